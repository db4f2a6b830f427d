/*
 * Finds and opens the USB light pen among HID devices, switches it into a mode and starts a
 * background reading thread that passes its reports to ShowHIDData. Calibration corners are stored
 * in the device's flash as feature reports: readFlash fills srcX/srcY from it and
 * btn_writeFlash_Click writes them back. checkPointInArea tests sensor points against the
 * quadrilateral in Chkpts1. Pen points can go to a drawing application window as WM_COPYDATA text
 * messages. The constructor sets localized strings first, then opens the device, then switches
 * mode, then starts tracking.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ObdaNor.Res.LangStr;

namespace ObdaNor
{
    public partial class LightPenForm : Form
    {
        /// <summary>
        /// SendLightText uses FindWindow to find the drawing application's top-level window by
        /// title and SendMessage to reach it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        // Messages understood by the companion programs LightPenIII, LightPen3_Lite and the
        // drawing application.
        private const uint WM_RIGHTSIDE = 0x8011;
        private const uint WM_LEFTSIDE = 0x8012;
        private const uint WM_TOPSIDE = 0x8013;
        private const uint WM_BOTTOMSIDE = 0x8014;
        private const uint WM_ReStart = 0x8015;
        private const uint WM_AP = 0x8017;
        private const int WS_EX_NOACTIVATE = 0x08000000;
        private const int CP_NOCLOSE_BUTTON = 0x200;

        /// <summary>
        /// The light pen's USB ids as they appear in its HID device path.
        /// </summary>
        private const string CompareDevice = "vid_04b4&pid_1004";
        /// <summary>
        /// Report IDs go in byte 0 of each report buffer: command reports carry a mode, and flash
        /// feature reports carry the calibration corners.
        /// </summary>
        private const byte CommandReportID = 2;
        private const byte FlashReportID = 3;
        /// <summary>
        /// Sensor coordinate range, used to build default calibration corners when the flash holds
        /// none.
        /// </summary>
        private const int SensorWidth = 2593;
        private const int SensorHeight = 1953;

        /// <summary>
        /// Starts invalid; ListForHidDevice closes any open handle before searching again.
        /// </summary>
        private IntPtr OpenHIDHandle = Win32Api.INVALID_HANDLE_VALUE;
        /// <summary>
        /// Report byte lengths of the open device, used to size report buffers; before a device is
        /// found they are zero, which is why buffers take a Math.Max with a minimum size.
        /// </summary>
        private Win32Api.HidCaps OpenCapabilities;
        private HIDProcDelegate ShowData;
        private Thread Read_Write_Thread;
        private bool b_IsDeviceOn, detectFlag, b_IsPreviewOn;
        private bool TouchDeviceFlag, MouseorPoint;
        private bool touchDown, cursorControl, buttonDown, RKeyFlag, isMousemove, IntoCalibration;
        private bool RightSideFlag, LeftSideFlag, TopSideFlag, BottomSideFlag;
        private bool pen1Use, pen2Use, pen3Use, pen4Use, pen5Use;
        private bool oldPen1Use, oldPen2Use, oldPen3Use, oldPen4Use, oldPen5Use;
        private List<Point> ePoint1 = new List<Point>(), ePoint2 = new List<Point>(), ePoint3 = new List<Point>(), ePoint4 = new List<Point>(), ePoint5 = new List<Point>();
        private double speed1 = 60, speed2 = 60, speed3 = 60, speed4 = 60, speed5 = 60;
        private double oldspeed1 = 60, oldspeed2 = 60, oldspeed3 = 60, oldspeed4 = 60, oldspeed5 = 60;
        private Point p1LastPoint, p2LastPoint, p3LastPoint, p4LastPoint, p5LastPoint;
        private int newPenCount, oldPenCount;
        private int x, y, x2, y2, x3, y3, x4, y4, x5, y5;
        private float wPx, wPy;
        private PointF MouselastPoint, RKeyPoint;
        private float screenWidth, screenHeight;
        /// <summary>
        /// Index 0 to 3 is top-left, top-right, bottom-left, bottom-right, matching the order of
        /// the corners in the flash report.
        /// </summary>
        private float[] srcX = new float[4], srcY = new float[4], dstX = new float[4], dstY = new float[4];
        private Point[] Chkpts1 = new Point[4];
        /// <summary>
        /// Default corners are inset by this fraction of the sensor size on each side.
        /// </summary>
        private float calibrationMargin = 0.1f;
        private double fingerDistance = 10;
        private int maxPointCount = 5;
        private int calibrationState, pointcount, pointcountrow, pointcountcol;
        private Warper warper = new Warper();
        private Form CalibrationForm;
        private PictureBox target;
        private TweenLibrary tween1;
        private Label DisplayText;
        private PreviewForm previewDialog;
        private System.Windows.Forms.Timer imagetimer;
        private decimal tempPreviewExposureValue;
        private string Msg_Calibration, Msg_CalibrationFinish, Msg_CalibrationFinishTitle, USBErrorStr;

        public LightPenForm()
        {
            InitializeComponent();
            // Runs before the device search because a failed search shows USBErrorStr, which is
            // set here.
            adjustCulture();
            // The selected item's text is the product string the device must report to be
            // accepted.
            DeviceType_List.SelectedIndex = 0;
            screenWidth = (float)Screen.PrimaryScreen.Bounds.Width;
            screenHeight = (float)Screen.PrimaryScreen.Bounds.Height;
            // The form is never shown, but Invoke from the reading thread needs its handle.
            CreateHandle();
            // The device is opened for overlapped I/O with up to two search rounds, and the user
            // sees an error if none is found; mode switching and tracking start only on success.
            if (ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, true, true, 2))
            {
                ModeSwitch(Win32Api.HIDMagicNumber.NormalMode);
                StartHID();
            }
        }

        /// <summary>
        /// The language table for the user's culture; cultures without one get English.
        /// </summary>
        internal static ResourceManager LangTable()
        {
            // Only the language part of the culture counts, so "de-AT" and "de-DE" both give "de".
            switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "de":
                    return de.ResourceManager;
                case "ru":
                    return ru.ResourceManager;
                case "vi":
                    return vi.ResourceManager;
                default:
                    return en.ResourceManager;
            }
        }

        private void adjustCulture()
        {
            ResourceManager r = LangTable();
            Calibration.Text = r.GetString("Menu_Calibration");
            PreviewWindow.Text = r.GetString("Menu_Preview");
            About.Text = r.GetString("Menu_About");
            Exit.Text = r.GetString("Menu_Exit");
            Msg_Calibration = r.GetString("Msg_Calibration");
            Msg_CalibrationFinish = r.GetString("Msg_CalibrationFinish");
            // The finish dialog's title reuses the calibration menu text.
            Msg_CalibrationFinishTitle = r.GetString("Menu_Calibration");
            USBErrorStr = r.GetString("Msg_Error");
        }

        /// <summary>
        /// Opens the first HID device whose path holds compareDevice and whose product string is
        /// deviceType, trying up to retryTimes times, and reads its report sizes. Without a device,
        /// OpenHIDHandle is left invalid and, with showMessage, the user is told.
        /// </summary>
        private bool ListForHidDevice(string compareDevice, string deviceType, uint desiredAccess, uint shareMode, bool overlapped, bool showMessage, int retryTimes)
        {
            if (OpenHIDHandle != Win32Api.INVALID_HANDLE_VALUE)
                Win32Api.CloseHandle(OpenHIDHandle);
            OpenHIDHandle = Win32Api.INVALID_HANDLE_VALUE;
            Guid hidGuid = Guid.Empty;
            Win32Api.HidD_GetHidGuid(ref hidGuid);
            // Each round re-enumerates present HID interfaces; the loop ends early as soon as a
            // matching device has been opened.
            for (int retry = 0; retry < retryTimes && OpenHIDHandle == Win32Api.INVALID_HANDLE_VALUE; retry++)
            {
                IntPtr deviceInfoSet = Win32Api.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, Win32Api.DIGCF_PRESENT | Win32Api.DIGCF_DEVICEINTERFACE);
                Win32Api.SP_DEVICE_INTERFACE_DATA interfaceData = new Win32Api.SP_DEVICE_INTERFACE_DATA();
                interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                for (int index = 0; Win32Api.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref hidGuid, index, ref interfaceData); index++)
                {
                    int size = 0;
                    // This first call passes no buffer and only reports the size the detail
                    // structure needs.
                    Win32Api.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref size, IntPtr.Zero);
                    IntPtr detail = Marshal.AllocHGlobal(size);
                    Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                    string path = null;
                    if (Win32Api.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detail, size, ref size, IntPtr.Zero))
                        path = Marshal.PtrToStringAuto(new IntPtr(detail.ToInt64() + 4));
                    Marshal.FreeHGlobal(detail);
                    // The path is lowercased before the substring test, so CompareDevice must be
                    // lowercase.
                    if (path == null || path.ToLowerInvariant().IndexOf(compareDevice) < 0)
                        continue;
                    IntPtr handle = Win32Api.CreateFile(path, desiredAccess, shareMode, IntPtr.Zero, Win32Api.OPEN_EXISTING, overlapped ? Win32Api.FILE_FLAG_OVERLAPPED : 0, IntPtr.Zero);
                    if (handle == Win32Api.INVALID_HANDLE_VALUE)
                        continue;
                    byte[] product = new byte[256];
                    // The product string comes back as UTF-16 with trailing nulls, which are
                    // trimmed before the exact comparison.
                    if (Win32Api.HidD_GetProductString(handle, product, product.Length) && System.Text.Encoding.Unicode.GetString(product).TrimEnd('\0') == deviceType)
                    {
                        IntPtr preparsedData = IntPtr.Zero;
                        Win32Api.HidD_GetPreparsedData(handle, ref preparsedData);
                        // Report sizes are kept in OpenCapabilities for every later report buffer.
                        Win32Api.HidP_GetCaps(preparsedData, out OpenCapabilities);
                        Win32Api.HidD_FreePreparsedData(preparsedData);
                        OpenHIDHandle = handle;
                        break;
                    }
                    // A device with matching ids but a different product string is closed, and the
                    // search goes on.
                    Win32Api.CloseHandle(handle);
                }
                Win32Api.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            if (OpenHIDHandle == Win32Api.INVALID_HANDLE_VALUE)
            {
                if (showMessage)
                    MessageBox.Show(USBErrorStr, "USB Info.", MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the command report that puts the device into a mode, with the current exposure,
        /// opening the device first when it is not open. False when the device does not take it.
        /// </summary>
        private bool ModeSwitch(Win32Api.HIDMagicNumber mode)
        {
            if (OpenHIDHandle == Win32Api.INVALID_HANDLE_VALUE)
                ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, false, false, 2);
            // At least three bytes are always sent: report ID, mode and exposure.
            byte[] report = new byte[Math.Max((int)OpenCapabilities.OutputReportByteLength, 3)];
            report[0] = CommandReportID;
            report[1] = (byte)mode;
            // The decimal-to-byte cast drops any fraction and throws OverflowException for values
            // outside 0 to 255.
            report[2] = (byte)numeric_exposure.Value;
            uint written;
            return Win32Api.WriteFile(OpenHIDHandle, report, report.Length, out written, IntPtr.Zero);
        }

        /// <summary>
        /// Starts (or resumes) tracking with the calibration in the device's flash: reports from the
        /// reading thread go to ShowHIDData. Points go to the drawing application instead of the
        /// mouse while its window is open.
        /// </summary>
        private void StartHID()
        {
            if (OpenHIDHandle == Win32Api.INVALID_HANDLE_VALUE)
                return;
            loadCalibrationData();
            b_IsDeviceOn = detectFlag = true;
            // Decided once per start: if the window titled "Dual Pen White Board" is not open at
            // this moment, points go to the mouse.
            MouseorPoint = Win32Api.FindWindow(null, "Dual Pen White Board") != IntPtr.Zero;
            ShowData = new HIDProcDelegate(ShowHIDData);
            // A new reader thread starts only if none is running, so repeated calls reuse it; as a
            // background thread it does not keep the process alive.
            if (Read_Write_Thread == null || !Read_Write_Thread.IsAlive)
            {
                Read_Write_Thread = new Thread(ReadDataThread);
                Read_Write_Thread.IsBackground = true;
                Read_Write_Thread.Start();
            }
        }

        /// <summary>
        /// Reads the four calibration points (sensor coordinates, top-left, top-right, bottom-left,
        /// bottom-right) from the device's flash. An empty flash gives the whole sensor, inset by
        /// the calibration margin.
        /// </summary>
        private void readFlash()
        {
            // Seventeen bytes hold the report ID plus four corners of four bytes each.
            byte[] report = new byte[Math.Max((int)OpenCapabilities.FeatureReportByteLength, 17)];
            report[0] = FlashReportID;
            bool read = Win32Api.HidD_GetFeature(OpenHIDHandle, report, report.Length);
            for (int i = 0; i < 4; i++)
            {
                // Each coordinate is a little-endian 16-bit value; bytes 0x2C, 0x01 give 0x2C +
                // 0x01 * 256 = 300.
                int px = report[1 + i * 4] + report[2 + i * 4] * 256;
                int py = report[3 + i * 4] + report[4 + i * 4] * 256;
                // A failed read, or a coordinate of 0xFFFF as in erased flash, gives that corner
                // its default.
                if (!read || px == 0xFFFF || py == 0xFFFF)
                {
                    // Even indices are left corners and indices below 2 are top corners; with
                    // margin 0.1, corner 0 is 2593 * 0.1 = 259.3, 1953 * 0.1 = 195.3 and corner 3
                    // is 2333.7, 1757.7.
                    srcX[i] = SensorWidth * (i % 2 == 0 ? calibrationMargin : 1 - calibrationMargin);
                    srcY[i] = SensorHeight * (i < 2 ? calibrationMargin : 1 - calibrationMargin);
                }
                else
                {
                    srcX[i] = px;
                    srcY[i] = py;
                }
            }
        }

        /// <summary>
        /// Writes the four calibration points to the device's flash.
        /// </summary>
        private void btn_writeFlash_Click(object sender, EventArgs e)
        {
            byte[] report = new byte[Math.Max((int)OpenCapabilities.FeatureReportByteLength, 17)];
            report[0] = FlashReportID;
            for (int i = 0; i < 4; i++)
            {
                // Coordinates are truncated to int, then written low byte first; 2333.7 becomes
                // 2333 = 0x091D, stored as 0x1D then 0x09, which readFlash reads back as 2333.
                report[1 + i * 4] = (byte)((int)srcX[i] & 0xFF);
                report[2 + i * 4] = (byte)(((int)srcX[i] >> 8) & 0xFF);
                report[3 + i * 4] = (byte)((int)srcY[i] & 0xFF);
                report[4 + i * 4] = (byte)(((int)srcY[i] >> 8) & 0xFF);
            }
            Win32Api.HidD_SetFeature(OpenHIDHandle, report, report.Length);
        }

        /// <summary>
        /// True when the sensor point lies inside the padded tracking area Chkpts1 (its corners in
        /// clockwise order).
        /// </summary>
        private bool checkPointInArea(int px, int py)
        {
            bool inside = false;
            // Even-odd ray casting: j trails i, so each pass checks the edge from corner j to
            // corner i, and inside flips at every edge that a ray from the point toward +X
            // crosses.
            for (int i = 0, j = Chkpts1.Length - 1; i < Chkpts1.Length; j = i++)
            {
                // The span test skips horizontal edges, so the division below never has a zero
                // denominator; for the square (0,0),(10,0),(10,10),(0,10) and point (5,5), only
                // the edge at x = 10 lies to the right, so the result is true.
                if ((Chkpts1[i].Y > py) != (Chkpts1[j].Y > py)
                    && px < (float)(Chkpts1[j].X - Chkpts1[i].X) * (py - Chkpts1[i].Y) / (Chkpts1[j].Y - Chkpts1[i].Y) + Chkpts1[i].X)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Same protocol as SendLightThreePoint, with a count of 1.
        /// </summary>
        public void SendLightPoint(Point Newpoint)
        {
            // The message is "count,x,y" with further x,y pairs; Point(120, 45) is sent as
            // "1,120,45".
            SendLightText("1," + Newpoint.X + "," + Newpoint.Y);
        }

        /// <summary>
        /// Same protocol as SendLightThreePoint, with a count of 2.
        /// </summary>
        public void SendDualLightPoint(Point Newpoint, Point Newpoint2)
        {
            SendLightText("2," + Newpoint.X + "," + Newpoint.Y + "," + Newpoint2.X + "," + Newpoint2.Y);
        }

        private void SendLightText(string text)
        {
            // The text is sent as ANSI bytes, one per character, so cbData uses the string length.
            IntPtr hglobal = Marshal.StringToHGlobalAnsi(text);
            IntPtr hWnd = FindWindow(null, "Dual Pen White Board");
            COPYDATASTRUCT lParam = default(COPYDATASTRUCT);
            lParam.dwData = IntPtr.Zero;
            lParam.cbData = text.Length;
            lParam.lpData = hglobal;
            // Message 74 is WM_COPYDATA; SendMessage waits until the receiver returns, so the
            // buffer can be freed right after.
            Win32Api.SendMessage(hWnd, 74u, 0u, ref lParam);
            Marshal.FreeHGlobal(hglobal);
        }
    }
}
