using System;
using System.Windows.Forms;

namespace WindowsFormsCDROM
{
    static class Program
    {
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
