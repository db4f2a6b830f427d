using System;
using System.Windows.Forms;

namespace ObdaNor
{
    static class Program
    {
        /// <summary>
        /// The running driver form. It stays hidden; the tray icon is its face.
        /// </summary>
        public static LightPenForm Run;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Run = new LightPenForm();
            Application.Run();
        }
    }
}
