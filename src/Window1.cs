/*
 * Drives a window that creates or removes a team of network adapters through the native calls of
 * TeamingConsole.func, and shows the progress of each operation. At start it reads the saved mode
 * from the registry and asks whether a team exists. BodyDisable then fills the checkbox list
 * either with the team's member adapters, greyed and masked, or with every adapter for selection.
 * The checkbox handlers keep iSelCount and the native selection in step by list position. Create
 * and Remove each run the native call on a BackgroundWorker and call ShowLoadingAnim, whose two
 * timers animate and poll until tmr_Tick sees the result, redraws the list and swaps the Create
 * and Remove buttons.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Win32;
using TeamingConsole;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Threading;
namespace TeamingGenie
{
    /// <summary>
    /// Window1.xaml 的互動邏輯
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Animates the settings panel's height; the storyboard targets it by name at casBody, and
        /// btnSeting_OnMyClick refills its key frames on each click.
        /// </summary>
        private DoubleAnimationUsingKeyFrames CasH = new DoubleAnimationUsingKeyFrames();
        /// <summary>
        /// Animates imgmsi's Canvas.Top in step with CasH, so the image moves by the same 375 units
        /// as the panel grows or shrinks.
        /// </summary>
        private DoubleAnimationUsingKeyFrames ImgY = new DoubleAnimationUsingKeyFrames();
        private Storyboard sb = new Storyboard();
        /// <summary>
        /// Fires every 100 ms to step the loading frames and, once the wait set by iAnimCount has
        /// passed, poll the native state for completion.
        /// </summary>
        private DispatcherTimer tmr = new DispatcherTimer();
        /// <summary>
        /// Fires each second to nudge the progress bar, which it never takes past 99.
        /// </summary>
        private DispatcherTimer tmr2 = new DispatcherTimer();
        /// <summary>
        /// False while the settings storyboard runs, so clicks during the animation are ignored;
        /// sb_Completed sets it back.
        /// </summary>
        private bool bAniok = true;
        /// <summary>
        /// Loading cycles of 10 frames left before tmr_Tick starts polling; it keeps counting down
        /// below zero, which gives the timeout.
        /// </summary>
        private int iAnimCount = 6;
        private int iAninum = 1;
        /// <summary>
        /// Result of ChkDelTeam(1) at startup, used to pick which list and which button are shown
        /// first.
        /// </summary>
        private bool bHaveTeaming;
        /// <summary>
        /// Teaming mode: 0 shows FEC/GEC, 1 shows LACP. The same value is stored as a string under
        /// "Mode", and AddTeam receives it plus one.
        /// </summary>
        private int SelectedIndex;
        /// <summary>
        /// Opened writable because tmr_Tick writes the mode back after a team is created.
        /// </summary>
        private RegistryKey regkey;
        private SolidColorBrush disabledBrush = new SolidColorBrush(Color.FromRgb(89, 89, 89));
        private bool bSeting = false;
        private bool bIsRemove = false;
        /// <summary>
        /// Number of checked adapter boxes, which tmr_Tick also uses as the member count a new team
        /// must reach.
        /// </summary>
        private int iSelCount = 0;
        public Window1() {
			// Sends XAML markup trace output at every level to the default listener, which writes
			// to the debugger output.
			System.Diagnostics.PresentationTraceSources.Refresh();
            System.Diagnostics.PresentationTraceSources.MarkupSource.Switch.Level = System.Diagnostics.SourceLevels.All;
            System.Diagnostics.PresentationTraceSources.MarkupSource.Listeners.Add(new System.Diagnostics.DefaultTraceListener());
            InitializeComponent();

            regkey = Registry.LocalMachine.OpenSubKey(@"Software\PELRAVEL\TeamingGenie", true);
            if (regkey == null) {
                // Falls back to the 32-bit registry view when the key is not found in the native
                // view.
                regkey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\PELRAVEL\TeamingGenie", true);
            }
            if (regkey != null) {
                SelectedIndex = int.Parse((string)regkey.GetValue("Mode"));
            }

            Storyboard.SetTargetProperty(CasH, new PropertyPath(StackPanel.HeightProperty));
            Storyboard.SetTargetProperty(ImgY, new PropertyPath(Canvas.TopProperty));
            // Targets are names in the window's name scope, which is why sb.Begin is passed this.
            Storyboard.SetTargetName(CasH, "casBody");
            Storyboard.SetTargetName(ImgY, "imgmsi");
            sb.Children.Add(CasH);
            sb.Children.Add(ImgY);
            sb.Completed += new EventHandler(sb_Completed);
            // HoldEnd keeps the panel at its final height and position after the 0.5 s animation,
            // rather than snapping back.
            sb.FillBehavior = FillBehavior.HoldEnd;

            // Called with 1 here and in tmr_Tick, where the return is read as whether a team
            // exists; bgRemove_DoWork passes 0.
            bHaveTeaming = TeamingConsole.func.ChkDelTeam(1);
            if (bHaveTeaming) {
                if (!BodyDisable(true)) {
                    // A false return means the member list could not be shown, so removal of the
                    // team starts at once.
                    btnRemove_OnMyClick(btnRemove);
                }
                btnCreate.Visibility = System.Windows.Visibility.Hidden;
                
            } else {
                // Create starts disabled; the cx_Checked calls made while listing adapters enable
                // it once a box is counted.
                btnCreate.DisableBtn = true;
                btnRemove.Visibility = System.Windows.Visibility.Hidden;
                BodyDisable(false);
            }
            tmr.Interval = TimeSpan.FromMilliseconds(100);
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr2.Interval = TimeSpan.FromSeconds(1);
            tmr2.Tick += new EventHandler(tmr2_Tick);
            prBar.Maximum = 100;
            prBar.Minimum = 0;
        }
        void tmr2_Tick(object sender, EventArgs e) {
            // Progress stops at 99 here, so only tmr_Tick's check can show 100%. For example, 30
            // ticks with no result show 30%.
            if (prBar.Value >= 99) {
                return;
            }
            prBar.Value+=1;
            tbprBar.Text = String.Format("{0}%", prBar.Value);
        }
        /// <summary>
        /// Rebuilds the checkbox list. With true it lists the existing team's members, greyed under
        /// a mask; with false it lists every adapter, each checked. It returns false only in the
        /// true branch, when fewer members are found than iSelCount.
        /// </summary>
        bool BodyDisable(bool b) {
            int safeCount = 50;
            checkdec.Children.Clear();
            // Any value other than 0 or 1 leaves the combo text as it was.
            if (SelectedIndex == 0)
            {
                cbModSel.Text = "FEC/GEC";
            }
            else if (SelectedIndex == 1)
            {
                cbModSel.Text = "Link Aggregation\\LACP(802.3ad)";
            }

            if (b)
            {
                TeamingConsole.func.ListTeam();
                int memberCount = TeamingConsole.func.GetNumSonAdapter();
                // checkdec is already cleared, so a false return leaves the list empty. At startup
                // iSelCount is 0, so this fails only on a negative count.
                if (memberCount < this.iSelCount) {
                    return false;
                }
                iSelCount = 0;
                msk.Background = (ImageBrush)Resources["msk"];
                // This mask covers only the lower part of the window, from 320 down, over the
                // member list, so those boxes cannot be changed while the top stays usable.
                Canvas.SetTop(msk, 320);
                Canvas.SetLeft(msk, 0);
                msk.Width = 320;
                msk.Height = 310;
                brloading.Visibility = System.Windows.Visibility.Hidden;
                msk.Visibility = System.Windows.Visibility.Visible;
                imgBody.Source = (BitmapImage)Resources["c10"];
                cbModSel.Foreground = disabledBrush;
                btnCreate.DisableBtn = true;
                
                // Child position k is the native member index k, which the checkbox handlers rely
                // on when they look a box up by position.
                for (int k = 0; k < memberCount; k++)
                {
                    String memberName = Marshal.PtrToStringUni(TeamingConsole.func.GetSonAdapterName(k));
                    CheckBox cx = new CheckBox();
                    {
                        cx.Template = (ControlTemplate)Resources["checkbox1"];
                        cx.Content = memberName;
                        cx.Checked += new RoutedEventHandler(cx_Checked);
                        cx.Unchecked += new RoutedEventHandler(cx_Unchecked);
                        checkdec.Children.Add(cx);
                        cx.Foreground = disabledBrush;
                        cx.ToolTip = memberName;
                        // Calling the handler directly sets IsChecked, which raises Checked again;
                        // that nested call counts the box, so iSelCount rises by one per box.
                        cx_Checked(cx, null);
                    }
                }
            }
            else
            {
                iSelCount = 0;
                imgBody.Source = (BitmapImage)Resources["c101"];
                cbModSel.Foreground = Brushes.White;
                // Adapter names are read by index from the native list, and each one is checked as
                // it is added, so all adapters start selected.
                int adapterCount = TeamingConsole.func.GetAdapterSize();
                for (int k = 0; k < adapterCount; k++)
                {
                    TeamingConsole.func.GetAdapterSize();
                    String adapterName = Marshal.PtrToStringUni(TeamingConsole.func.GetAdapterName(k));
                    if (adapterName == "" && safeCount > 0)
                    {
                        safeCount--;
                        // An empty name retries the same index rather than skipping it, which
                        // keeps checkbox positions aligned with adapter indexes. safeCount caps
                        // retries across all adapters; once it runs out, an empty name is listed
                        // as it is.
                        k--;
                        continue;
                    }
                    CheckBox cx = new CheckBox();
                    cx.Template = (ControlTemplate)Resources["checkbox1"];
                    {
                        cx.Content = adapterName;
                        cx.Checked += new RoutedEventHandler(cx_Checked);
                        cx.Unchecked += new RoutedEventHandler(cx_Unchecked);
                        cx.Foreground = Brushes.White;
                        checkdec.Children.Add(cx);
                        cx.ToolTip = adapterName;
                        cx_Checked(cx, null);
                    }
                }
                
            }
            return true;
        }
        /// <summary>
        /// Runs every 100 ms. It cycles background frames l1 to l10, and iAnimCount falls by one
        /// per full cycle, so polling starts after about 6 s (60 ticks). It reports failure when
        /// iAnimCount reaches -301, about 307 cycles or 3070 ticks after ShowLoadingAnim. Once
        /// progress is 100 it resets iAnimCount to 2, so the finished view appears after one or two
        /// more cycles.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e) {
            brloading.Background = (ImageBrush)Resources[String.Format("l{0}", iAninum)];
            iAninum++;
            if (iAninum > 10)
            {
                iAnimCount--;
                iAninum = 1;
            }
            if (iAnimCount > 0)
            {
                return;
            }
            if (iAnimCount < -300) {
                // Stopped first: the timers tick on while the modal box is open.
                tmr.Stop();
                tmr2.Stop();
                MessageBox.Show("Action fail!", "TeamingGanie", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }
            if (!bIsRemove && prBar.Value != 100) {
                // For a create, the team must exist and also report at least as many members as
                // boxes were selected before it counts as done.
                if (TeamingConsole.func.ChkDelTeam(1)) {
                    TeamingConsole.func.ListTeam();
                    if (TeamingConsole.func.GetNumSonAdapter() < this.iSelCount) {
                        return;
                    }
                    prBar.Value = 100;
                    tbprBar.Text = String.Format("{0}%", prBar.Value);
                }
            } else if (bIsRemove && prBar.Value != 100) {
                if (!TeamingConsole.func.ChkDelTeam(1)) {
                    prBar.Value = 100;
                    tbprBar.Text = String.Format("{0}%", prBar.Value);
                }
            } else if (!bIsRemove && prBar.Value == 100) {
                // Shows the new team's members greyed, then saves the mode so the next start shows
                // the same choice.
                BodyDisable(true);
                tmr.Stop();
                tmr2.Stop();
                btnRemove.Visibility = Visibility.Visible;
                btnCreate.Visibility = Visibility.Hidden;
                if (regkey != null)
                    regkey.SetValue("Mode",SelectedIndex.ToString());
            } else if (bIsRemove && prBar.Value == 100) {
                // Disabled first, as in the constructor; BodyDisable(false) re-enables it.
                btnCreate.DisableBtn = true;
                // With no team left, all adapters are listed and checked again for a new team.
                BodyDisable(false);
                tmr.Stop();
                tmr2.Stop();
                msk.Visibility = System.Windows.Visibility.Hidden;
                btnRemove.Visibility = Visibility.Hidden;
                btnCreate.Visibility = Visibility.Visible;
            }
            if (prBar.Value == 100) {
                iAnimCount = 2;
            }
            
        }
        /// <summary>
        /// Mirrors cx_Checked: a direct call clears IsChecked, and the nested Unchecked event does
        /// the decrement. The native deselection uses the box's position in checkdec as the adapter
        /// index.
        /// </summary>
        void cx_Unchecked(object sender, RoutedEventArgs e) {
            CheckBox cx = (CheckBox)sender;
            if (cx.IsChecked != false)
            {
                cx.IsChecked = false;
            }
            else
            {
                iSelCount--;
            }
            // The visibility test stops a hidden Create button from being changed while the member
            // list is shown.
            if(iSelCount <= 0 && btnCreate.Visibility != Visibility.Hidden)
                btnCreate.DisableBtn = true;
            for (int k = 0; k < checkdec.Children.Count; k++)
            {
                if (checkdec.Children[k] == cx)
                {
                    TeamingConsole.func.UnSelAdapter(k);
                }
            }
        }
        /// <summary>
        /// iSelCount counts a box when its Checked event arrives, IsChecked already set by a click
        /// or by the nested event of a direct call that flips IsChecked.
        /// </summary>
        void cx_Checked(object sender, RoutedEventArgs e) {
            CheckBox cx = (CheckBox)sender;
            if (cx.IsChecked != true)
            {
                cx.IsChecked = true;
            }
            else
            {
                iSelCount++;
            }
            if (iSelCount > 0) {
                btnCreate.DisableBtn = false;
            }
            // Every child is compared by reference, and the matching position is passed to
            // SelAdapter as the adapter index.
            for (int k = 0; k < checkdec.Children.Count; k++)
            {
                if (checkdec.Children[k] == cx)
                {
                    TeamingConsole.func.SelAdapter(k);
                }
            }
        }
        void sb_Completed(object sender, EventArgs e) {
            // The panel state flips only when the animation ends, so bSeting tells which direction
            // the next click animates.
            bSeting = !bSeting;
            bAniok = true;
            btnSeting.SetBtnStatus(bSeting);
        }
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            // Dragging starts only from the top 30 units of the title image or the mask; Preview
            // lets this run before child elements handle the press.
            if (e.Source == img1 || e.Source == msk) {
                if (e.GetPosition(this).Y < 30)
                    DragMove();
            }
        }
        private void btnSeting_OnMyClick(object source) {
            if (!bAniok)
                return;
            bAniok = false;
            CasH.KeyFrames.Clear();
            ImgY.KeyFrames.Clear();
            if (!bSeting) {
                CasH.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
                // Opens the panel from 0 to 375 high over 0.5 s while the image moves from 320 to
                // 695, keeping it just below the panel.
                CasH.KeyFrames.Add(new LinearDoubleKeyFrame(375, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
                ImgY.KeyFrames.Add(new LinearDoubleKeyFrame(320, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
                ImgY.KeyFrames.Add(new LinearDoubleKeyFrame(695, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
                sb.Begin(this, true);
            }else{
                CasH.KeyFrames.Add(new LinearDoubleKeyFrame(375, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
                // Reverses the opening animation: the panel shrinks to 0 and the image returns to
                // 320.
                CasH.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
                ImgY.KeyFrames.Add(new LinearDoubleKeyFrame(695, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.0))));
                ImgY.KeyFrames.Add(new LinearDoubleKeyFrame(320, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5))));
                sb.Begin(this, true);
            }
        }
        private void btnRemove_OnMyClick(object source) {
            BackgroundWorker bg = new BackgroundWorker();
            bg.WorkerSupportsCancellation = true;
            bg.WorkerReportsProgress = true;
            bg.DoWork += new DoWorkEventHandler(bgRemove_DoWork);

            // Set before the timers start, so tmr_Tick picks the removal branches.
            this.bIsRemove = true;
            ShowLoadingAnim();
            bg.RunWorkerAsync();
        }
        private void ShowLoadingAnim() {
            // Resets the wait to six cycles and covers the whole 320 by 760 window with the
            // loading mask, then restarts both timers with progress at 0.
            iAnimCount = 6;
            msk.Width = 320;
            msk.Height = 760;
            Canvas.SetLeft(msk, 0);
            Canvas.SetTop(msk, 0);
            brloading.Visibility = System.Windows.Visibility.Visible;
            msk.Visibility = System.Windows.Visibility.Visible;
            msk.Background = (ImageBrush)Resources["msk2"];
            tmr.Start();
            prBar.Value = 0;
            tbprBar.Text = String.Format("{0}%", prBar.Value);
            tmr2.Start();
        }
        private void btnCreate_OnMyClick(object source) {
            bIsRemove = false;
            BackgroundWorker bg = new BackgroundWorker();
            bg.WorkerSupportsCancellation = true;
            bg.WorkerReportsProgress = true;
            bg.DoWork += new DoWorkEventHandler(bgCreate_DoWork);
            ShowLoadingAnim();
            // Passing the mode as the worker argument fixes it at start; bgCreate_DoWork adds one,
            // so mode 0 calls AddTeam(1) and mode 1 calls AddTeam(2).
            bg.RunWorkerAsync(SelectedIndex);
        }
        void bgRemove_DoWork(object sender,DoWorkEventArgs e) {
            // The return value is ignored; tmr_Tick detects completion by polling ChkDelTeam(1).
            TeamingConsole.func.ChkDelTeam(0);
        }
        void bgCreate_DoWork(object sender, DoWorkEventArgs e) {
            TeamingConsole.func.AddTeam((int)e.Argument + 1);
        }
        private void btnClose_OnMyClick(object source) {
            Close();
        }
        /// <summary>
        /// Switches the parent's background between the c4 and c1 resources as the toggle is
        /// checked and unchecked.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)sender).Parent.SetValue(Grid.BackgroundProperty, Resources["c4"]);
        }
        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ((ToggleButton)sender).Parent.SetValue(Grid.BackgroundProperty, Resources["c1"]);
        }

        /// <summary>
        /// Copies the chosen combo item into SelectedIndex and sets its label; other indexes leave
        /// both unchanged.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
			if (cbModSel.SelectedIndex == 0)
            {
                cbModSel.Text = "FEC/GEC";
                this.SelectedIndex = 0;
            }
            else if (cbModSel.SelectedIndex == 1)
            {
                cbModSel.Text = "Link Aggregation\\LACP(802.3ad)";
                this.SelectedIndex = 1;
            }
            
        }

        private void tb_Checked(object sender, RoutedEventArgs e) {
            ((ToggleButton)sender).Background = (ImageBrush)Resources["c9"];
        }

        private void tb_Unchecked(object sender, RoutedEventArgs e) {
            ((ToggleButton)sender).Background = (ImageBrush)Resources["c7"];
        }
        private void btnHelp_OnMyClick(object source) {
            brHelp.Visibility = System.Windows.Visibility.Visible;
        }

        private void Hyperlink_RequestNavigate(object sender,
                                       RequestNavigateEventArgs e) {
            Hyperlink hl = (Hyperlink)sender;
            string navigateUri = hl.NavigateUri.ToString();
            // Opens the link's address in a separate process; marking the event handled keeps the
            // window itself from navigating.
            Process.Start(new ProcessStartInfo(navigateUri));
            e.Handled = true;
        }
        private void btnHelpClose_OnMyClick(object source) {
            brHelp.Visibility = System.Windows.Visibility.Hidden;
        }

    }
}
