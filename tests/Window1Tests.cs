using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;
namespace TeamingGenie.Tests
{
    public class Window1Tests
    {
        /// <summary>
        /// A window whose markup or one of whose images is missing can't open, so every image that
        /// Window1.xaml names must be packed in the exe beside window1.baml.
        /// </summary>
        [Fact]
        public void WindowAndEveryImageItNamesArePacked() {
            // The test runs from tests/bin/<configuration>/net10.0/.
            DirectoryInfo output = new DirectoryInfo(System.AppContext.BaseDirectory);
            string root = output.Parent.Parent.Parent.Parent.FullName;
            string exe = Path.Combine(root, "src", "bin", output.Parent.Name, "net48", "TeamingGenie.exe");
            string xaml = File.ReadAllText(Path.Combine(root, "src", "Window1.xaml"));
            string[] images = Regex.Matches(xaml, @"Images/\w+\.png").Select(m => m.Value.ToLowerInvariant()).Distinct().ToArray();
            Assert.Equal(20, images.Length);

            Assembly assembly = Assembly.LoadFile(exe);
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream("TeamingGenie.g.resources"))) {
                string[] packed = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
                Assert.Contains("window1.baml", packed);
                Assert.Empty(images.Except(packed));
            }
        }
    }
}
