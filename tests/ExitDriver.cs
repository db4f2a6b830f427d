using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Started by MenuTests as a process of its own, since ObdaNor's Exit ends the whole process:
    /// clicks Exit with the given windows listed as open. Exit code 3: the program is still running.
    /// With a MenuTests method named, runs it instead, from another folder than the program's (as
    /// after a start from the Run key), with the program's folder this one, beside ObdaNor.exe.
    /// Exit code 4: it passed.
    /// </summary>
    static class ExitDriver
    {
        static int Main(string[] args)
        {
            ObdaNorSession s = new ObdaNorSession(args[0]);
            if (args.Length > 1)
            {
                Directory.SetCurrentDirectory(Path.GetTempPath());
                typeof(MenuTests).GetMethod(args[1], System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { s });
                s.Dispose();
                return 4;
            }
            s.Call("Exit_Click", null, EventArgs.Empty);
            return 3;
        }
    }
}
