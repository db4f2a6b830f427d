/*
 * Starts ObdaNor's entry point on a dedicated STA thread after environment variables name files in
 * a fresh temp folder, then waits until Program.Run holds the form. Tests reach the form's private
 * members by reflection, always through Form.Invoke, feed frames by appending lines, and poll the
 * log or open forms with WaitFor. Dispose stops the reader thread, closes every form and the
 * message loop, then deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ObdaNor;
using System.Resources;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One run of ObdaNor inside the test: Program.Main on a UI thread of its own, the device
    /// stand-in's settings pointed at a fresh folder, frames fed by appending to the frames file.
    /// </summary>
    public class ObdaNorSession : IDisposable
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obdanor-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly LightPenForm Form;
        private readonly Thread ui;

        public string Frames { get { return Path.Combine(Dir, "frames.txt"); } }
        public string Log { get { return Path.Combine(Dir, "log.txt"); } }
        public string Flash { get { return Path.Combine(Dir, "flash.bin"); } }

        public ObdaNorSession(string windows = "", string culture = "en-US", bool unplugged = false, string flashFrom = null)
        {
            File.WriteAllText(Frames, "");
            if (flashFrom != null)
                File.Copy(flashFrom, Flash);
            // Set before the entry point runs, so the started program sees this session's paths,
            // window list and plug state.
            Environment.SetEnvironmentVariable("PEN_FRAMES", Frames);
            Environment.SetEnvironmentVariable("PEN_LOG", Log);
            Environment.SetEnvironmentVariable("PEN_FLASH", Flash);
            Environment.SetEnvironmentVariable("PEN_WINDOWS", windows);
            Environment.SetEnvironmentVariable("PEN_UNPLUGGED", unplugged ? "1" : "0");
            FieldInfo run = typeof(LightPenForm).Assembly.GetType("ObdaNor.Program").GetField("Run");
            // Cleared first, so the wait below sees this session's form and not one left by an
            // earlier session.
            run.SetValue(null, null);
            ui = new Thread(() => typeof(LightPenForm).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.CurrentCulture = ui.CurrentUICulture = new CultureInfo(culture);
            ui.IsBackground = true;
            ui.Start();
            // Unplugged, the start shows an error box titled 'USB Info.'; its text is checked
            // against the English Msg_Error and the box closed before the form is awaited.
            if (unplugged)
                Assert.Equal(Text("Msg_Error"), MessageBoxText("USB Info."));
            Assert.True(WaitFor(() => run.GetValue(null) != null), "the form was not created");
            Form = (LightPenForm)run.GetValue(null);
        }

        /// <summary>
        /// The text of the open message box with this title; with close, the box is closed as its
        /// OK button would.
        /// </summary>
        public static string MessageBoxText(string title, bool close = true)
        {
            Form box = null;
            // Polls the open forms for one whose type name is MessageBoxForm with this exact
            // title; an untitled box is found with an empty title.
            Assert.True(WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Text == title)) != null), "no box titled " + title);
            string text = (string)box.GetType().GetField("msgbox_text", Any).GetValue(box);
            if (close)
                box.Invoke(new Action(() => { box.DialogResult = DialogResult.OK; box.Close(); }));
            return text;
        }

        /// <summary>A text of the English language table.</summary>
        public static string Text(string key)
        {
            return new ResourceManager("ObdaNor.Res.LangStr.en", typeof(LightPenForm).Assembly).GetString(key);
        }

        public void Feed(params string[] lines)
        {
            // Each line is one frame; an empty string adds an empty line, which the tests use to
            // end a stroke.
            File.AppendAllText(Frames, string.Join("\n", lines) + "\n");
        }

        public object Call(string method, params object[] args)
        {
            // Runs on the UI thread and blocks until the method returns; its exceptions come back
            // wrapped by reflection.
            return Form.Invoke(new Func<object>(() => typeof(LightPenForm).GetMethod(method, Any).Invoke(Form, args)));
        }

        public object Get(string field)
        {
            return Form.Invoke(new Func<object>(() => typeof(LightPenForm).GetField(field, Any).GetValue(Form)));
        }

        public void Set(string field, object value)
        {
            Form.Invoke(new Action(() => typeof(LightPenForm).GetField(field, Any).SetValue(Form, value)));
        }

        public string[] LogLines()
        {
            return File.Exists(Log) ? File.ReadAllLines(Log) : new string[0];
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            // Checks every 50 ms; with the default 10000 that is 200 tries, plus one last check
            // after the deadline.
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>Waits until the log holds a line that starts with each prefix, in that order.</summary>
        public void WaitForLog(params string[] prefixes)
        {
            Assert.True(WaitFor(() => Ordered(LogLines(), prefixes) >= 0), "log lacks, in order: " + string.Join(" | ", prefixes) + "\nlog:\n" + string.Join("\n", LogLines()));
        }

        private static int Ordered(string[] lines, string[] prefixes)
        {
            int at = -1;
            foreach (string prefix in prefixes)
            {
                // Each prefix is searched only after the previous match: for lines A, B, A,
                // prefixes A, A give index 2, while B, B give -1.
                at = Array.FindIndex(lines, at + 1, l => l.StartsWith(prefix));
                if (at < 0)
                    return -1;
            }
            return at;
        }

        public void Dispose()
        {
            Thread reader = (Thread)Get("Read_Write_Thread");
            if (reader != null)
            {
                // The reader is stopped before the forms close and given up to 3 seconds to end.
                reader.Abort();
                reader.Join(3000);
            }
            Form.Invoke(new Action(() =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                    open.Close();
                ((NotifyIcon)typeof(LightPenForm).GetField("notifyIcon1", Any).GetValue(Form)).Visible = false;
                // Ends the message loop on the UI thread so the entry point can return and ui.Join
                // below completes.
                Application.ExitThread();
            }));
            ui.Join(5000);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
