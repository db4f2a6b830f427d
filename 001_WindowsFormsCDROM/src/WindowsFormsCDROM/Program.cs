/*
 * Starts Form1 and passes the first command-line argument, if any, as its mode string; any later
 * arguments are ignored.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsCDROM
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length == 0)
                Application.Run(new Form1());
            else
                Application.Run(new Form1(args[0]));
        }
    }
}
