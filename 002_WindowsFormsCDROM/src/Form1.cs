/*
 * Turns a USB device's CD-ROM drive and one of its USB interfaces off or on by launching
 * devcon.exe from a fixed subfolder of the user's Documents folder. It finds the drive and reads
 * its status through WMI queries on Win32_CDROMDrive. The startup argument picks the path when the
 * form loads: "ON" or an empty argument runs the disable sequence. "OFF" first makes sure the
 * device is attached, prompting in the user's language until it is or the user cancels, and then
 * runs the enable sequence, which polls the drive and records a result code in an existing Log.ini
 * through writeINI. The devcon helpers and writeINI swallow their exceptions, so a failure shows
 * only as a missing effect or the code 9.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.IO;

namespace WindowsFormsCDROM
{
    public class Form1 : Form
    {
        /// <summary>
        /// Vendor and product IDs handed to USBClass.GetUSBDevice; the hardware ID strings in
        /// DisableUSBDevice and EnableDevice hold the same pair in hex.
        /// </summary>
        private const uint MyDeviceVID = 0x1C4D;
        private const uint MyDevicePID = 0x0203;

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Startup argument. Form1(string) leaves it null when given null or an empty string, so
        /// Form1_Load matches none of its branches and the form just shows its button.
        /// </summary>
        private string _args = null;
        /// <summary>
        /// Filled by reference through USBClass.GetUSBDevice on each presence check.
        /// </summary>
        private USBClass.DeviceProperties USBDeviceProperties;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 67);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(110, 37);
            this.button1.TabIndex = 0;
            this.button1.Text = "Recovery";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.Location = new System.Drawing.Point(32, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(110, 37);
            this.button2.TabIndex = 1;
            this.button2.Text = "Execute Hotfix";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(180, 61);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "SP8-C2 Hotfix V1.1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }
        private IContainer components;
        private Button button1;
        private Button button2;
        /// <summary>
        /// Prompt text set by adjustCulture; Form1_Load calls that before the retry prompt can
        /// show.
        /// </summary>
        private string detectlanguage = "";

        #endregion

        public Form1(string value)
        {
            InitializeComponent();

            if (!String.IsNullOrEmpty(value))
            {
                this._args = value;
            }
        }
        /// <summary>
        /// Sets _args to an empty string, so Form1_Load starts the disable sequence at once.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            _args = "";
        }
        /// <summary>
        /// Result of USBClass.GetUSBDevice for MyDeviceVID and MyDevicePID; Form1_Load uses it to
        /// decide whether to prompt before enabling.
        /// </summary>
        private bool SP8DeviceIsEnable()
        {
            return USBClass.GetUSBDevice(MyDeviceVID, MyDevicePID, ref USBDeviceProperties, true);
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // "ON" and "" both take the disable path; any other non-null value besides "OFF" does
            // nothing here.
            if (_args=="ON" || _args == "")
            {
                button2_Click(null, null);
            }
            else if (_args == "OFF")
            {
                adjustCulture();
                if (SP8DeviceIsEnable())
                {
                    button1_Click(null, null);
                }
                else
                {
                    // The prompt shows at least once, since the check just failed. Retry re-runs
                    // the check; Cancel or closing the box logs code 9 and ends the process
                    // without enabling anything.
                    do
                    {
                        DialogResult res = MessageBox.Show(detectlanguage, "", MessageBoxButtons.RetryCancel, MessageBoxIcon.Information);
                        if (res != DialogResult.Retry)
                        {
                            writeINI(9);
                            System.Environment.Exit(System.Environment.ExitCode);
                            Application.Exit();
                        }
                    } while (!SP8DeviceIsEnable());
                    button1_Click(null, null);
                }
            }
        }
        /// <summary>
        /// Stores ErrorCode under the "Error Code" key of section "defaults"; the TINI instance is
        /// disposed by the using block, and any error is ignored.
        /// </summary>
        public void writeINI(int ErrorCode)
        {
            string documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            try
            {
                // Only an existing Log.ini is updated; a missing file is not created.
                if (File.Exists(documentsPath + @"\SP8-C2" + @"\Log.ini"))
                {
                    using (TINI ini = new TINI(Path.Combine(documentsPath + @"\SP8-C2", "Log.ini")))
                    {
                        ini.setKeyValue("defaults", "Error Code", ErrorCode.ToString());
                    }
                }
            }
            catch { }
        }
        private void adjustCulture()
        {
            // Takes the two-letter language part: "zh-TW" gives "zh" and gets the traditional
            // Chinese text, while only "zh-CN" gets the simplified one.
            String culturename = System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2);

            switch (culturename)
            {
                case "zh":
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN")
                    {
                        detectlanguage = "请先插上USB线连接照相机模组，再进行解除安装。";
                    }
                    else
                    {
                        detectlanguage = "請先插上USB線連接照相機模組，再進行解除安裝。";
                    }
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
                // Any language not listed falls back to the English prompt.
                default:
                    detectlanguage = "Please plug in USB cable to connect camera module, then continue uninstallation.";
                    break;
            }
        }
        /// <summary>
        /// Launches devcon once for each WMI CD-ROM drive whose Name matches the fixed device name,
        /// so no matching drive means nothing runs.
        /// </summary>
        public void DisableCDROM()
        {
            string environmentpath = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
            foreach (ManagementObject cd in searcher.Get())
            {
                try
                {
                    // The try sits inside the loop, so an exception on one drive, such as a null
                    // Name, skips only that drive.
                    if (cd["Name"].ToString() == "SP8 USB Device")
                    {
                        #region "on My Document"
                        environmentpath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        String filePath = environmentpath + "\\SP8-C2\\";
                        String aFileName = "devcon.exe";
                        ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                        // The wildcard pattern lets devcon match the USB storage device without
                        // its full hardware ID.
                        pro.Arguments = "disable *usbstor*sp8*";
                        pro.WindowStyle = ProcessWindowStyle.Hidden;
                        pro.CreateNoWindow = true;
                        pro.UseShellExecute = true;
                        Process p = Process.Start(pro);
                        // A zero timeout returns at once; button2_Click's 5 s sleep is what gives
                        // devcon time to act.
                        p.WaitForExit(0);
                        p.Close();
                        #endregion on My Document
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Re-enables only matching drives whose WMI Status is not "OK", so a healthy drive is left
        /// alone; each launch waits up to one second.
        /// </summary>
        public void EnableCDROM()
        {
            string environmentpath = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
            foreach (ManagementObject cd in searcher.Get())
            {
                try
                {
                    if (cd["Name"].ToString() == "SP8 USB Device" && cd["Status"].ToString() != "OK")
                    {
                        environmentpath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        String filePath = environmentpath + "\\SP8-C2\\";
                        String aFileName = "devcon.exe";
                        ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                        pro.Arguments = "enable *usbstor*sp8*";
                        pro.WindowStyle = ProcessWindowStyle.Hidden;
                        pro.CreateNoWindow = true;
                        pro.UseShellExecute = true;
                        Process p = Process.Start(pro);
                        p.WaitForExit(1000);
                        p.Close();
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Targets one USB interface (MI_02) by its full hardware ID with revision, unlike the
        /// wildcard used for the CD-ROM drive.
        /// </summary>
        public void DisableUSBDevice()
        {
            string environmentpath = string.Empty;
            try
            {
                environmentpath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                String filePath = environmentpath + "\\SP8-C2\\";
                String aFileName = "devcon.exe";
                ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                pro.Arguments = "disable USB\\VID_1C4D&PID_0203&REV_0008&MI_02";
                pro.WindowStyle = ProcessWindowStyle.Hidden;
                pro.CreateNoWindow = true;
                pro.UseShellExecute = true;
                Process p = Process.Start(pro);
                p.WaitForExit(0);
                p.Close();
            }
            catch { }
        }
        /// <summary>
        /// Counterpart of DisableUSBDevice, re-enabling the same interface ID.
        /// </summary>
        public void EnableDevice()
        {
            string environmentpath = string.Empty;
            try
            {
                environmentpath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                String filePath = environmentpath + "\\SP8-C2\\";
                String aFileName = "devcon.exe";
                
                ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                pro.Arguments = "enable USB\\VID_1C4D&PID_0203&REV_0008&MI_02";
                pro.WindowStyle = ProcessWindowStyle.Hidden;
                pro.CreateNoWindow = true;
                pro.UseShellExecute = true;
                Process p = Process.Start(pro);
                p.WaitForExit(0);
                p.Close();
            }
            catch { }
        }
        /// <summary>
        /// Does nothing unless devcon.exe is present. Otherwise it re-enables the USB interface,
        /// waits 5 s for the drive to come back, polls it, logs the outcome and ends the process.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (File.Exists(documentsPath + @"\SP8-C2" + @"\devcon.exe"))
            {
                EnableDevice();
                this.Cursor = Cursors.WaitCursor;
                System.Threading.Thread.Sleep(5000);
                // Starts at 0, so if no matching drive shows up in any pass, the log records 0.
                int errorCode = 0;
                // Each pass runs a fresh WMI query. The break leaves only the drive scan, so all
                // ten passes run with a 2 s pause each, about 20 s after the first 5 s wait.
                for (int j = 0; j < 10; j++)
                {
                    ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
                    foreach (ManagementObject cd in searcher1.Get())
                    {
                        if (cd["Name"].ToString() == "SP8 USB Device")
                        {
                            // A drive not yet "OK" gets another enable attempt, code 9 is logged
                            // at once, and devcon runs with "status *", waiting up to one second.
                            if (cd["Status"].ToString() != "OK")
                            {
                                EnableCDROM();
                                writeINI(9);
                                errorCode = 9;
                                #region "on My Document"
                                documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                String filePath = documentsPath + "\\SP8-C2\\";
                                String aFileName = "devcon.exe";
                                ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                                pro.Arguments = "status *";
                                pro.WindowStyle = ProcessWindowStyle.Hidden;
                                pro.CreateNoWindow = true;
                                pro.UseShellExecute = true;
                                Process p = Process.Start(pro);
                                p.WaitForExit(1000);
                                p.Close();
                                #endregion on My Document

                            }
                            else
                            {
                                errorCode = 0;
                                break;
                            }
                        }
                    }
                    System.Threading.Thread.Sleep(2000);
                }
                // The code of the last pass stays: 0 once the drive reports "OK", else 9.
                writeINI(errorCode);
                this.Cursor = Cursors.Default;
                System.Environment.Exit(System.Environment.ExitCode);
                Application.Exit();
            }
        }
        /// <summary>
        /// Looks for a logical disk whose volume label equals the folder name. Only when none
        /// exists does it poll the CD-ROM drive for up to ten passes, re-enabling it and running
        /// devcon status while its Status is not "OK".
        /// </summary>
        public void CheckCDROM()
        {
            string documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            bool hasdrive = false;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_LogicalDisk");
            try
            {
                foreach (ManagementObject disk in searcher.Get())
                {

                    // VolumeName can be null, so it is checked before ToString.
                    if (disk["VolumeName"] != null && disk["VolumeName"].ToString() == "SP8-C2")
                    {
                        hasdrive = true;
                    }
                }
                if (hasdrive == false)
                {
                    for (int j = 0; j < 10; j++)
                    {
                        searcher = new ManagementObjectSearcher("SELECT * FROM  Win32_CDROMDrive ");
                        foreach (ManagementObject cd in searcher.Get())
                        {
                            if (cd["Name"].ToString() == "SP8 USB Device")
                            {
                                if (cd["Status"].ToString() != "OK")
                                {
                                    EnableCDROM();
                                    #region "on My Document"
                                    documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                    String filePath = documentsPath + "\\SP8-C2\\";
                                    String aFileName = "devcon.exe";
                                    ProcessStartInfo pro = new ProcessStartInfo(filePath + aFileName);
                                    pro.Arguments = "status *";
                                    pro.WindowStyle = ProcessWindowStyle.Hidden;
                                    pro.CreateNoWindow = true;
                                    pro.UseShellExecute = true;
                                    Process p = Process.Start(pro);
                                    p.WaitForExit(1000);
                                    p.Close();
                                    #endregion on My Document
                                }
                                else break;
                            }
                            // This pause runs after each listed drive rather than once per pass,
                            // and the break above skips it for a drive that reports "OK".
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                }
            }
            catch
            {
                // Any WMI or launch error ends the check and restores the default cursor.
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Does nothing unless devcon.exe is present. Otherwise it disables the CD-ROM drive first,
        /// waits 5 s, then disables the USB interface and ends the process.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            string documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (File.Exists(documentsPath + @"\SP8-C2" + @"\devcon.exe"))
            {
                DisableCDROM();
                this.Cursor = Cursors.WaitCursor;
                System.Threading.Thread.Sleep(5000);
                DisableUSBDevice();
                this.Cursor = Cursors.Default;
                System.Environment.Exit(System.Environment.ExitCode);
                Application.Exit();
            }
        }
    }
    }
