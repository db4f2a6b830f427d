using System;

namespace Tests
{
    /// <summary>
    /// Started by MenuTests as a process of its own, since ObdaNor's Exit ends the whole process:
    /// clicks Exit with the given windows listed as open. Exit code 3: the program is still running.
    /// </summary>
    static class ExitDriver
    {
        static int Main(string[] args)
        {
            ObdaNorSession s = new ObdaNorSession(args[0]);
            s.Call("Exit_Click", null, EventArgs.Empty);
            return 3;
        }
    }
}
