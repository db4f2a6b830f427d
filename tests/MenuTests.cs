/*
 * Drives ObdaNor's tray menu on a live session: the tray click, the Run-key start-up entry,
 * starting LightPenIII, the About dialog, Exit, the mouse/touch setting and translated labels.
 * Menu and field reads go through the form's Invoke so they run on the UI thread. Items that show
 * a message box are clicked with BeginInvoke, so MessageBoxText can find and close the box. Tests
 * that need ObdaNor.exe in the program's own folder, or that end the process, run in a separate
 * driver process via RunDriver.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using ObdaNor;
using Xunit;

namespace Tests
{
    [Collection("ObdaNor")]
    public class MenuTests
    {
        private static readonly string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Reads a property of the named menu item on the UI thread; the item is fetched and read
        /// inside one Invoke.
        /// </summary>
        private static T Menu<T>(ObdaNorSession s, string field, Func<ToolStripMenuItem, T> read)
        {
            return (T)s.Form.Invoke(new Func<T>(() => read((ToolStripMenuItem)s.Get(field))));
        }

        /// <summary>
        /// True while the tray context menu accepts input; the About test uses it to see the menu
        /// disabled while the dialog is open.
        /// </summary>
        private static bool MenuEnabled(ObdaNorSession s)
        {
            return (bool)s.Form.Invoke(new Func<bool>(() => ((ContextMenuStrip)s.Get("contextMenuStrip1")).Enabled));
        }

        /// <summary>Runs the test in a folder of its own, as the program's current folder.</summary>
        private static void InFolder(Action<string> test)
        {
            string old = Directory.GetCurrentDirectory();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cwd-" + Guid.NewGuid().ToString("N"))).FullName;
            Directory.SetCurrentDirectory(folder);
            try { test(folder); }
            finally
            {
                Directory.SetCurrentDirectory(old);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LeftClickOnTheTrayIconOpensTheMenu()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                ContextMenuStrip menu = (ContextMenuStrip)s.Get("contextMenuStrip1");
                // OnMouseClick is non-public on NotifyIcon, so it is called through reflection to
                // simulate a left click without a real pointer.
                s.Form.Invoke(new Action(() => typeof(NotifyIcon).GetMethod("OnMouseClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(s.Get("notifyIcon1"), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) })));
                Assert.True((bool)s.Form.Invoke(new Func<bool>(() => menu.Visible)));
                // Closing the opened menu must not dispose the form.
                s.Form.Invoke(new Action(() => menu.Close()));
                Assert.False(s.Form.IsDisposed);
            }
        }

        [Fact]
        public void StartWithWindowsWritesAndRemovesTheRunValue()
        {
            // Code 1 would already have failed inside RunDriver with the driver's error output; 4
            // is the code expected once the named test has run.
            Assert.Equal(4, RunDriver("", "StartWithWindowsFromAnotherFolder"));
            using (ObdaNorSession s = new ObdaNorSession())
            {
                // Here the program's folder is the test host's, which has no ObdaNor.exe: one in
                // the current folder does not count.
                InFolder(folder =>
                {
                    File.WriteAllText(Path.Combine(folder, "ObdaNor.exe"), "");
                    // BeginInvoke, not Invoke: the click shows a modal box, and Invoke would block
                    // this thread until the box closed, so MessageBoxText could never close it.
                    s.Form.BeginInvoke(new Action(() => ((ToolStripMenuItem)s.Get("StartUp")).PerformClick()));
                    Assert.Equal("Could Not found ObdaNor!", ObdaNorSession.MessageBoxText(""));
                });
            }
        }

        /// <summary>Run by ExitDriver, in a process whose folder holds ObdaNor.exe.</summary>
        internal static void StartWithWindowsFromAnotherFolder(ObdaNorSession s)
        {
            // CreateSubKey makes sure the key exists, and DeleteValue with false does not throw on
            // a missing value, so the test starts with no entry.
            Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue("ObdaNor", false);
            s.Form.Invoke(new Action(() => ((ToolStripMenuItem)s.Get("StartUp")).PerformClick()));
            // The first click writes the running executable's path and checks the item.
            Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ObdaNor"));
            Assert.True(Menu(s, "StartUp", m => m.Checked));
            s.Form.Invoke(new Action(() => ((ToolStripMenuItem)s.Get("StartUp")).PerformClick()));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ObdaNor"));
            // A value with a different path is left as it is, and a box reports it.
            Registry.CurrentUser.OpenSubKey(RunKey, true).SetValue("ObdaNor", "elsewhere");
            s.Form.BeginInvoke(new Action(() => ((ToolStripMenuItem)s.Get("StartUp")).PerformClick()));
            Assert.Equal("The entry already exists", ObdaNorSession.MessageBoxText(""));
            Assert.Equal("elsewhere", Registry.CurrentUser.OpenSubKey(RunKey).GetValue("ObdaNor"));
            Registry.CurrentUser.OpenSubKey(RunKey, true).DeleteValue("ObdaNor", false);
        }

        [Fact]
        public void LightPenIIIStartsFromTheProgramsFolder()
        {
            Assert.Equal(4, RunDriver("", "LightPenIIIFromAnotherFolder"));
        }

        /// <summary>Run by ExitDriver, in a process whose folder holds ObdaNor.exe.</summary>
        internal static void LightPenIIIFromAnotherFolder(ObdaNorSession s)
        {
            string copy = Path.Combine(Application.StartupPath, "LightPenIII.exe");
            File.Delete(copy);
            // With no LightPenIII.exe beside the program, the click reports it in a box;
            // BeginInvoke keeps this thread free to read and close it.
            s.Form.BeginInvoke(new Action(() => s.Call("ExecuteLightPenIII_Click", null, EventArgs.Empty)));
            Assert.Equal("Could Not found LightPenIII ", ObdaNorSession.MessageBoxText(""));
            // A copy of ObdaNor stands in for LightPenIII: once started it opens the device too.
            File.Copy(typeof(LightPenForm).Assembly.Location, copy);
            try
            {
                s.Call("ExecuteLightPenIII_Click", null, EventArgs.Empty);
                // Two lines starting 'mode normal' are awaited: this session's and the started
                // copy's.
                Assert.True(ObdaNorSession.WaitFor(() => s.LogLines().Count(l => l.StartsWith("mode normal")) == 2), "LightPenIII did not start");
            }
            finally
            {
                // The started copy is not tracked here, so /proc is scanned for command lines
                // naming LightPenIII.exe; the driver's own names LightPenIIIFromAnotherFolder,
                // which does not match.
                foreach (string cmdline in Directory.GetDirectories("/proc").Where(d => File.Exists(d + "/cmdline")))
                {
                    // Entries such as /proc/self fail int.Parse, and a process may end between the
                    // read and the kill; both are ignored.
                    try
                    {
                        if (File.ReadAllText(cmdline + "/cmdline").Contains("LightPenIII.exe"))
                            Process.GetProcessById(int.Parse(Path.GetFileName(cmdline))).Kill();
                    }
                    catch (Exception) { }
                }
                File.Delete(copy);
            }
        }

        [Fact]
        public void AboutShowsTheProgramAndGivesTheMenuBack()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                // BeginInvoke so this thread can look for the dialog while the click handler is
                // still running on the UI thread.
                s.Form.BeginInvoke(new Action(() => s.Call("About_Click", null, EventArgs.Empty)));
                About_Dlg about = null;
                Assert.True(ObdaNorSession.WaitFor(() => (about = Application.OpenForms.OfType<About_Dlg>().FirstOrDefault()) != null));
                // Labels are read on the dialog's thread, in the order its Controls hold them, and
                // compared with the English texts for the three keys.
                string[] labels = (string[])about.Invoke(new Func<string[]>(() => about.Controls.OfType<Label>().Select(l => l.Text).ToArray()));
                Assert.Equal(new[] { "Label_Company", "Label_SoftwareName", "Label_Version" }.Select(ObdaNorSession.Text), labels);
                // While the dialog is open the tray menu is disabled; OK must enable it again once
                // the dialog hides.
                Assert.False(MenuEnabled(s));
                about.Invoke(new Action(() => about.btn_OK.PerformClick()));
                Assert.True(ObdaNorSession.WaitFor(() => !about.Visible));
                Assert.True(MenuEnabled(s));
            }
        }

        [Fact]
        public void ExitEndsTheProgramUnlessSPDriverIsOpen()
        {
            // Both runs use Exit in a driver process: the window list 'SP driver' must give exit
            // code 3, an empty list 0.
            Assert.Equal(3, RunDriver("SP driver"));
            Assert.Equal(0, RunDriver(""));
        }

        /// <summary>
        /// Exit, or the named test, in a process of its own (ExitDriver): Exit ends the whole
        /// process, and there the program's folder is the tests' own, which holds ObdaNor.exe.
        /// </summary>
        private static int RunDriver(string windows, string test = "")
        {
            // Runs Tests.exe under mono with the quoted window list first and the test name, empty
            // for Exit, second; the names have no spaces.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" \"" + windows + "\" " + test);
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process driver = Process.Start(start))
            {
                // Standard error is read asynchronously before waiting, so a full pipe cannot
                // stall the driver while this thread waits.
                System.Threading.Tasks.Task<string> errors = driver.StandardError.ReadToEndAsync();
                bool exited = driver.WaitForExit(30000);
                if (!exited)
                    driver.Kill();
                Assert.True(exited, "the driver hung");
                Assert.True(driver.ExitCode != 1, errors.Result);
                return driver.ExitCode;
            }
        }

        [Fact]
        public void SettingsItemsSwitchBetweenMouseAndTouch()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                // Item 2 selects touch mode, item 1 mouse mode; each click must set
                // TouchDeviceFlag and leave exactly one item checked.
                s.Form.Invoke(new Action(() => ((ToolStripMenuItem)s.Get("toolStripSettingMenuItem2")).PerformClick()));
                Assert.True((bool)s.Get("TouchDeviceFlag"));
                Assert.True(Menu(s, "toolStripSettingMenuItem2", m => m.Checked) && !Menu(s, "toolStripSettingMenuItem1", m => m.Checked));
                s.Form.Invoke(new Action(() => ((ToolStripMenuItem)s.Get("toolStripSettingMenuItem1")).PerformClick()));
                Assert.False((bool)s.Get("TouchDeviceFlag"));
                Assert.True(Menu(s, "toolStripSettingMenuItem1", m => m.Checked) && !Menu(s, "toolStripSettingMenuItem2", m => m.Checked));
            }
        }

        [Theory]
        [InlineData("en-US", "Calibration", "Exit")]
        [InlineData("de-DE", "Kalibrierung", "Beenden")]
        [InlineData("ru-RU", "калибровка", "ВЫЙТИ")]
        [InlineData("vi-VN", "Hiệu chỉnh", "Thoát")]
        [InlineData("fr-FR", "Calibration", "Exit")]
        public void LabelsFollowTheUsersLanguage(string culture, string calibration, string exit)
        {
            // The culture is set on the session's UI thread, so menu texts and messages follow it;
            // fr-FR must come out with the English texts.
            using (ObdaNorSession s = new ObdaNorSession(culture: culture))
            {
                Assert.Equal(calibration, Menu(s, "Calibration", m => m.Text));
                Assert.Equal(calibration, (string)s.Get("Msg_CalibrationFinishTitle"));
                // PreviewForm is built inside Invoke so it picks up the UI thread's culture, not
                // the test thread's.
                Assert.Equal(exit, (string)s.Form.Invoke(new Func<string>(() => new PreviewForm().btn_Exit.Text)));
            }
        }
    }
}
