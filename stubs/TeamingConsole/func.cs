// Stand-in for the network driver's teaming library: it drives no adapter. It lists this
// machine's Ethernet adapters and keeps the team it is asked to make, its mode and its members'
// names, in one file in the user's temp folder, so that the team is still there at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
namespace TeamingConsole
{
    public static class func
    {
        private static string teamFile = Path.Combine(Path.GetTempPath(), "TeamingConsole.team");
        private static string[] adapters = new string[0];
        private static string[] sons = new string[0];
        private static HashSet<int> selected = new HashSet<int>();
        private static IntPtr lastName = IntPtr.Zero;

        public static int GetAdapterSize() {
            adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(n => n.Name).ToArray();
            return adapters.Length;
        }
        public static IntPtr GetAdapterName(int k) {
            return ToUni(adapters[k]);
        }
        public static void SelAdapter(int k) {
            selected.Add(k);
        }
        public static void UnSelAdapter(int k) {
            selected.Remove(k);
        }
        /// <summary>
        /// Mode 1 is FEC/GEC and 2 is LACP. The file holds the mode, then one member a line.
        /// </summary>
        public static void AddTeam(int mode) {
            string[] members = adapters.Where((name, k) => selected.Contains(k)).ToArray();
            File.WriteAllLines(teamFile, new[] { mode.ToString() }.Concat(members));
        }
        /// <summary>
        /// 0 removes the team first; either way, says whether a team exists.
        /// </summary>
        public static bool ChkDelTeam(int chk) {
            if (chk == 0) {
                File.Delete(teamFile);
            }
            return File.Exists(teamFile);
        }
        public static void ListTeam() {
            sons = File.Exists(teamFile) ? File.ReadAllLines(teamFile).Skip(1).ToArray() : new string[0];
        }
        public static int GetNumSonAdapter() {
            return sons.Length;
        }
        public static IntPtr GetSonAdapterName(int k) {
            return ToUni(sons[k]);
        }
        // The caller reads each name at once and frees none, so the previous one is freed here.
        private static IntPtr ToUni(string name) {
            Marshal.FreeHGlobal(lastName);
            lastName = Marshal.StringToHGlobalUni(name);
            return lastName;
        }
    }
}
