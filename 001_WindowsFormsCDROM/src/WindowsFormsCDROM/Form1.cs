/*
 * Switches a USB camera's CD-ROM drive and one USB interface off or on by running devcon.exe from
 * the user's Documents\SP5-C folder, then ends the process. The mode string from the constructor
 * picks the path in Form1_Load: "ON" or an empty string runs the disable path in button2_Click,
 * and "OFF" waits for the device and then runs the enable path in button1_Click. The enable path
 * polls WMI Win32_CDROMDrive for the drive's Status and records 0 or 9 in Log.ini through
 * writeINI. adjustCulture must fill detectlanguage before the retry dialog uses it. Both paths do
 * nothing, and leave the form open, when devcon.exe is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsCDROM
{
    public partial class Form1 : Form
    {
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Passed with the PID to USBClass.GetUSBDevice in SP5DeviceIsEnable; the devcon
        /// hardware-ID strings below carry the same pair as literal text.
        /// </summary>
        private const UInt32 MyDeviceVID = 0x1C4D;  // SP5-C VID = 0x1C4D
        private const UInt32 MyDevicePID = 0x0206;  // SP5-C PID = 0x0206
        /// <summary>
        /// Compared with "ON", "OFF" and "" in Form1_Load; any other value, or null, starts neither
        /// path.
        /// </summary>
        private string _args;
        /// <summary>
        /// Empty until adjustCulture runs; used as the message text of the retry dialog.
        /// </summary>
        string detectlanguage = "";
        /// <summary>
        /// Passed by ref on every device check, so it holds whatever the latest GetUSBDevice call
        /// wrote into it.
        /// </summary>
        private USBClass.DeviceProperties USBDeviceProperties = new USBClass.DeviceProperties();
        public Form1(string value)
        {
            InitializeComponent();
            // A null or empty value leaves _args null, which matches none of the modes in
            // Form1_Load.
            if (!string.IsNullOrEmpty(value))
            {
                this._args = value;
            }
        }
        public Form1()
        {
            InitializeComponent();
            // Set to "" so that a start with no arguments runs the disable path.
            this._args = "";
        }
        /*---------------------------------------------*/
        /* Function：Check SP5-C device Is Enable       */
        /*---------------------------------------------*/
        private bool SP5DeviceIsEnable()
        {
            // Returns the bool from USBClass.GetUSBDevice for the fixed VID/PID pair.
            return USBClass.GetUSBDevice(MyDeviceVID, MyDevicePID, ref USBDeviceProperties, true);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Handlers are called directly with null arguments; neither handler reads sender or e.
            if ((_args == "ON") || (_args == ""))
                button2_Click(null, null);
            else if (_args == "OFF")
            {
                // Must come before the dialog below, or the dialog would show an empty message.
                adjustCulture();
                if (SP5DeviceIsEnable())
                    button1_Click(null, null);
                else
                {                
                    DialogResult result;
                    // Retry checks the device again; Cancel or closing the dialog records code 9
                    // and ends the process, so button1_Click is reached only once the device is
                    // found.
                    do
                    {
                       result = MessageBox.Show(detectlanguage, "", MessageBoxButtons.RetryCancel, MessageBoxIcon.Information);
                       if (result != DialogResult.Retry)
                       {
                           writeINI(9);
                           System.Environment.Exit(System.Environment.ExitCode);
                           Application.Exit();
                       }
                    } while (!SP5DeviceIsEnable());           
                    button1_Click(null, null);
                }
            }
        }
        /// <summary>
        /// Updates Log.ini only when it already exists; any exception from the path or from TINI is
        /// swallowed, so a failed write never stops the caller.
        /// </summary>
        public void writeINI(int ErrorCode)
        {

            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            try
            {
                if (File.Exists(path + @"\SP5-C\Log.ini"))
                {
                    using (TINI ini = new TINI(Path.Combine(path + @"\SP5-C", "Log.ini")))
                    {
                        ini.setKeyValue("defaults", "Error Code", ErrorCode.ToString());
                    }
                }
            }
            catch { };
        }
        private void adjustCulture()
        {
            // The first two letters of the culture name pick the text; for example "zh-TW" gives
            // "zh" and, not being "zh-CN", takes the second Chinese string.
            string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2);
            switch (cultureName)
            {
                case "zh":
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN")
                        detectlanguage = "请先插上USB线连接照相机模组，再进行解除安装。";
                    else
                        detectlanguage = "請先插上USB線連接照相機模組，再進行解除安裝。";
                    break;
                case "es":
                    detectlanguage = "Conecte el cable USB para conectar el módulo de cámara, y luego continuar la desinstalación.";
                    break;
                case "en":
                    detectlanguage = "Please plug in USB cable to connect camera module, then continue uninstallation.";
                    break;
                case "ja":
                    detectlanguage = "USBケーブルを差し込んで、カメラモジュールと接続します。それから、SP Driverを取り外してください。";
                    break;
                // Any other language falls back to the English text.
                default:
                    detectlanguage = "Please plug in USB cable to connect camera module, then continue uninstallation.";
                    break;

            }
        }
        /// <summary>
        /// For each CD-ROM entry named "SP5-C USB Device", runs devcon with a wildcard disable
        /// pattern. WaitForExit(0) returns at once, so devcon may still be running when this
        /// returns; button2_Click sleeps afterwards. An exception on one drive, such as a null
        /// Name, is swallowed and the loop goes on.
        /// </summary>
        public void DisableCDROM()
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
            foreach (ManagementObject drive in query.Get())
            {
                try
                {
                    if (drive["Name"].ToString() == "SP5-C USB Device")
                    {
                        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        string DevconDir = path + @"\SP5-C\";
                        string fileName = @"devcon.exe";
                        ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                        psi.Arguments = ("disable *usbstor*sp5*");
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        psi.UseShellExecute = true;
                        Process delPro = Process.Start(psi);
                        delPro.WaitForExit(0);
                        delPro.Close();
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Acts only on the matching drive whose Status is not "OK", and waits at most 1000 ms for
        /// each devcon run.
        /// </summary>
        public void EnableCDROM()
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
            foreach (ManagementObject drive in query.Get())
            {
                try
                {
                    if ((drive["Name"].ToString() == "SP5-C USB Device") && (drive["Status"].ToString() != "OK"))
                    {
                        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        string DevconDir = path + @"\SP5-C\";
                        string fileName = @"devcon.exe";
                        ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                        psi.Arguments = ("enable *usbstor*sp5*");
                        psi.WindowStyle = ProcessWindowStyle.Hidden;
                        psi.CreateNoWindow = true;
                        psi.UseShellExecute = true;
                        Process delPro = Process.Start(psi);
                        delPro.WaitForExit(1000);
                        delPro.Close();
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Targets one USB interface by full hardware ID (MI_02) rather than by WMI lookup, so it
        /// runs whether or not the device is present.
        /// </summary>
        public void DisableUSBDevice()
        {
            try
            {
                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string DevconDir = path + @"\SP5-C\";
                string fileName = @"devcon.exe";
                ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                psi.Arguments = ("disable USB\\VID_1C4D&PID_0206&REV_0008&MI_02"); // SP5-C hard code                
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = true;
                Process delPro = Process.Start(psi);
                delPro.WaitForExit(0);
                delPro.Close();
            }
            catch { }
        }
        /// <summary>
        /// Same devcon call as DisableUSBDevice with "enable"; button1_Click calls it before
        /// polling the drive.
        /// </summary>
        public void EnableDevice()
        {
            try
            {

                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                string DevconDir = path + @"\SP5-C\";
                string fileName = @"devcon.exe";
                ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                psi.Arguments = ("enable USB\\VID_1C4D&PID_0206&REV_0008&MI_02"); // SP5-C hard code
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = true;
                Process delPro = Process.Start(psi);
                delPro.WaitForExit(0);
                delPro.Close();
            }
            catch { }
        }
        /// <summary>
        /// Enable path: enables the USB interface, waits 5 s, then makes ten WMI passes 2 s apart,
        /// re-enabling the CD-ROM when its Status is not "OK". Example: Status is "Error" in passes
        /// 1–3 and "OK" from pass 4, so errorCode is 9 after pass 3 and 0 from pass 4 on, and 0 is
        /// written. If no drive with that name appears in any pass, errorCode stays 0.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (File.Exists(path + @"\SP5-C\devcon.exe"))
            {
                EnableDevice();
                this.Cursor = Cursors.WaitCursor;
                // Blocks the UI thread; the wait cursor is all the user sees while the device
                // comes back.
                Thread.Sleep(5000);
                int errorCode = 0;
                // All ten passes always run: the break below leaves only the foreach, not this
                // loop.
                for (int retry = 0; retry < 10; retry++)
                {
                    ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
                    foreach (ManagementObject drive in query.Get())
                    {
                        if (drive["Name"].ToString() == "SP5-C USB Device")
                        {
                            if (drive["Status"].ToString() == "OK")
                            {
                                errorCode = 0;
                                break;
                            }
                            else
                            {
                                EnableCDROM();
                                // Written on each failing pass; the writeINI after the loop
                                // replaces it with the final code.
                                writeINI(9);
                                errorCode = 9;
                                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                string DevconDir = path + @"\SP5-C\";
                                string fileName = @"devcon.exe";
                                ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                                // devcon's output is not read; the process is only started and
                                // waited on for up to 1 s.
                                psi.Arguments = ("status *");
                                psi.WindowStyle = ProcessWindowStyle.Hidden;
                                psi.CreateNoWindow = true;
                                psi.UseShellExecute = true;
                                Process delPro = Process.Start(psi);
                                delPro.WaitForExit(1000);
                                delPro.Close();
                            }
                        }
                    }
                    Thread.Sleep(2000);
                }
                // The code of the last pass stays: 0 once the drive reports "OK", else 9.
                writeINI(errorCode);
                this.Cursor = Cursors.Default;
                System.Environment.Exit(System.Environment.ExitCode);
                Application.Exit();
            }
        }
        /// <summary>
        /// Checks for the drive only when no logical disk carries the volume label "SP5-C";
        /// otherwise it polls the CD-ROM drives ten times, re-enabling the named drive while its
        /// Status is not "OK". Any exception ends the polling and restores the default cursor.
        /// </summary>
        public void CheckCDROM()
        {

            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            bool hasVolumeName = false;
            /*Check Volumename*/
            ManagementObjectSearcher queryVolume = new ManagementObjectSearcher("SELECT * FROM  Win32_LogicalDisk");
            try
            {
                foreach (ManagementObject drive in queryVolume.Get())
                {
                    // Drives without a volume label report a null VolumeName, hence the check
                    // before ToString.
                    if (drive["VolumeName"] != null && drive["VolumeName"].ToString() == "SP5-C")
                        hasVolumeName = true;
                }

                if (!hasVolumeName)
                {
                    for (int retry = 0; retry < 10; retry++)
                    {
                        queryVolume = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
                        foreach (ManagementObject drive in queryVolume.Get())
                        {
                            if (drive["Name"].ToString() == "SP5-C USB Device")
                            {
                                if (drive["Status"].ToString() == "OK")
                                    break;
                                else
                                {
                                    EnableCDROM();
                                    path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                    string DevconDir = path + @"\SP5-C\";
                                    string fileName = @"devcon.exe";
                                    ProcessStartInfo psi = new ProcessStartInfo(DevconDir + fileName);
                                    psi.Arguments = ("status *");
                                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                                    psi.CreateNoWindow = true;
                                    psi.UseShellExecute = true;
                                    Process delPro = Process.Start(psi);
                                    delPro.WaitForExit(1000);
                                    delPro.Close();
                                }
                            }
                            // Runs once per drive entry, so a pass over three drives sleeps 3 s;
                            // the break for an "OK" drive skips it.
                            Thread.Sleep(1000);
                        }
                    }
                }
            }
            catch { this.Cursor = Cursors.Default; }
        }
        /// <summary>
        /// Disable path: disables the CD-ROM, waits 5 s, disables the USB interface, then ends the
        /// process.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            if (File.Exists(path + @"\SP5-C\devcon.exe"))
            {
                DisableCDROM();
                this.Cursor = Cursors.WaitCursor;
                // Gives the devcon run started by DisableCDROM time to work, since DisableCDROM
                // does not wait for it.
                Thread.Sleep(5000);
                DisableUSBDevice();
                this.Cursor = Cursors.Default;
                System.Environment.Exit(System.Environment.ExitCode);
                Application.Exit();
            }
        }
    }
}
