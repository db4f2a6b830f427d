using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using System.Management;
using Microsoft.Win32;
using System.Media;

namespace ObdaNor
{
    public partial class LightPenForm : Form
    {
        /// <summary>
        /// Acts only while cursorControl and buttonDown are both true, so nothing happens during
        /// calibration, which clears cursorControl. Each qualifying tick turns one held press into
        /// one right click at the cursor's current position.
        /// </summary>
        private void XP_RKey_timer_Tick(object sender, EventArgs e)
        {
            if (cursorControl && buttonDown)
            {
                // A borderless 1x1 topmost form whose back colour equals its transparency key
                // draws nothing visible; it is shown and disposed at once, before the click is
                // sent.
                Form dummy = new Form();
                dummy.BackColor = dummy.TransparencyKey = Color.FromName("Control");
                dummy.FormBorderStyle = FormBorderStyle.None;
                dummy.Width = dummy.Height = 1;
                dummy.TopMost = true;
                dummy.Show();
                dummy.Dispose();
                // Both records go to a single SendInput call so the down and up arrive as one
                // pair. dx and dy are zero with no move flag, so the cursor does not move.
                INPUT[] inputs = new INPUT[2];
                inputs[0] = new INPUT();
                inputs[0].type = 0; /* INPUT_MOUSE */
                inputs[0].mi.dx = 0;
                inputs[0].mi.dy = 0;
                inputs[0].mi.mouseData = 0;
                inputs[0].mi.dwFlags = 0x0008; /* right button down */
                inputs[0].mi.time = 0;
                inputs[0].mi.dwExtraInfo = IntPtr.Zero;
                inputs[1] = new INPUT();
                inputs[1].type = 0; /* INPUT_MOUSE */
                inputs[1].mi.dx = 0;
                inputs[1].mi.dy = 0;
                inputs[1].mi.mouseData = 0;
                inputs[1].mi.dwFlags = 0x0010; /* right button up */
                inputs[1].mi.time = 0;
                inputs[1].mi.dwExtraInfo = IntPtr.Zero;
                // SendInput needs the size of one INPUT record as its last argument, taken here
                // from the marshalled struct.
                Win32Api.SendInput(2, inputs, Marshal.SizeOf(inputs[0]));
                // Clearing buttonDown means later ticks do nothing until buttonDown is true again,
                // so a long press yields one click rather than one per tick.
                RKeyFlag = true;
                buttonDown = false;
            }
        }

        // Data receiving thread ------------------------------------------------------
        private void ReadDataThread()
        {
            // Reads input reports of OpenCapabilities.InputReportByteLength bytes into one reused
            // buffer, with one OVERLAPPED and one event for every read. The loop has no exit
            // condition.
            Win32Api.OVERLAPPED HIDOverlapped = new Win32Api.OVERLAPPED();

            // Manual-reset event, created unsignalled, so it stays set after a read completes
            // until ResetEvent below clears it.
            IntPtr ol_rd_evt_handle = Win32Api.CreateEvent(IntPtr.Zero, true, false, String.Empty);
            HIDOverlapped.EventHandle = ol_rd_evt_handle;

            HIDOverlapped.Offset = 0;
            HIDOverlapped.OffsetHigh = 0;
            int numberOfBytesRead = 0;
            int r;
            bool pending = false;
            Byte[] readBuffer1 = new Byte[OpenCapabilities.InputReportByteLength];

            while (true)
            {
                // pending is true only when ReadFile returned false with ERROR_IO_PENDING. A read
                // that completes at once leaves it false and sets the event, so the wait returns
                // immediately. A read that fails outright also leaves it false, so the read is
                // issued again on the next pass.
                if (!pending)
                    pending = !Win32Api.ReadFile(OpenHIDHandle, readBuffer1,
                    OpenCapabilities.InputReportByteLength, out numberOfBytesRead,
                    ref HIDOverlapped) && Marshal.GetLastWin32Error() == Win32Api.ERROR_IO_PENDING;
                // This waits at most one second. A read still pending after a timeout is waited
                // for again, not issued anew over the same OVERLAPPED and buffer.
                r = Win32Api.WaitForSingleObject(ol_rd_evt_handle, 1000);
                // 0 is WAIT_OBJECT_0: the read finished and readBuffer1 holds a report.
                if (r == 0)
                {
                    pending = false;
                    if (ShowData != null)
                        try
                        {
                            // Invoke runs ShowData on the UI thread and returns only after it
                            // finishes, so the next ReadFile into the same buffer starts after the
                            // handler has used it. Any exception, such as the form being gone, is
                            // dropped and reading continues.
                            Invoke(ShowData, new object[] { readBuffer1 });
                        }
                        catch (Exception)
                        {
                        }
                }

                // The event is cleared only when no read is outstanding, so the next wait cannot
                // return at once on the previous completion's signal.
                if (!pending)
                    Win32Api.ResetEvent(ol_rd_evt_handle);
            }
        }

        private void StartUp_Click(object sender, EventArgs e)
        {
            // Both exe checks look in the application folder, not the current directory, which
            // differs from it when the program is started from Run.
            string strfile = Application.StartupPath;
            // The existence check is for ObdaNor.exe in that folder, while the value written below
            // is Application.ExecutablePath.
            strfile = strfile + "\\ObdaNor.exe";
            bool isExe = File.Exists(strfile);
            if (!isExe)
            {
                MessageBox.Show("Could Not found ObdaNor!");
                return;
            }
            // Opened writable under HKCU, so only the current user's start-up list changes and no
            // elevation is needed.
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey Run = HKCU.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            // Follows the item's Checked state as it stands when the handler runs. Checked with no
            // value writes the path; checked with a value already present only shows a message;
            // unchecked deletes the value if present.
            if (StartUp.Checked)
            {
                if (Run.GetValue("ObdaNor") == null)
                {
                    // Stored as ExpandString, so environment variables in the path would be
                    // expanded when the entry is read.
                    Run.SetValue("ObdaNor", Application.ExecutablePath, RegistryValueKind.ExpandString);
                    StartUp.Checked = true;
                }
                else
                {
                    MessageBox.Show("The entry already exists");
                }
            }//若选择开机启动，则在注册表键下写入自身
            else
            {
                if (Run.GetValue("ObdaNor") != null)
                {
                    Run.DeleteValue("ObdaNor");
                }
                StartUp.Checked = false;
            }
            Run.Close();
        }

        /// <summary>
        /// Starts LightPenIII.exe from the application folder with that folder as its working
        /// directory, so relative paths it opens resolve there rather than to this process's
        /// current directory.
        /// </summary>
        private void ExecuteLightPenIII_Click(object sender, EventArgs e)
        {
            bool isExe;
            string strfile = Application.StartupPath;
            strfile = strfile + "\\LightPenIII.exe";
            isExe = File.Exists(strfile);
            if (isExe)
            {
                ProcessStartInfo ProInfo = new ProcessStartInfo();
                ProInfo.WorkingDirectory = Application.StartupPath;
                ProInfo.FileName = strfile;
                Process.Start(ProInfo);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Could Not found LightPenIII ");

            }
        }

        /// <summary>
        /// Opens the calibration screen and puts the form into calibration: the menu is disabled,
        /// the cursor hidden, and cursorControl cleared so the pen does not drive the cursor or
        /// click while corners are taken.
        /// </summary>
        private void Calibration_Click(object sender, EventArgs e)
        {
            notifyIcon1.ContextMenuStrip.Enabled = false;
            IntPtr hWnd;

            const uint WM_SINGLE_FINGER = 0x8016;

            // FindWindow matches by window title only; the message is sent to whatever handle it
            // returns.
            hWnd = Win32Api.FindWindow(null, "LightPenIII");
            Win32Api.SendMessage(hWnd, WM_SINGLE_FINGER, IntPtr.Zero, IntPtr.Zero);

            System.Windows.Forms.Cursor.Hide();
            Rectangle WorkingArea = new Rectangle();
            CalibrationForm = new Form();
            target = new PictureBox();
            tween1 = new TweenLibrary();
            screenWidth = (float)Screen.PrimaryScreen.Bounds.Width;
            screenHeight = (float)Screen.PrimaryScreen.Bounds.Height;

            CalibrationForm.WindowState = FormWindowState.Maximized;
            CalibrationForm.FormBorderStyle = FormBorderStyle.None;
            Assembly asm = Assembly.GetExecutingAssembly();
            // The target image is an embedded resource, so a name that does not match the resource
            // makes the stream null and the Bitmap constructor throws.
            Stream s = asm.GetManifestResourceStream("ObdaNor.Res.target.png");
            Bitmap bm = new Bitmap(s);
            target.Height = bm.Size.Height;
            target.Width = bm.Size.Width;
            target.Image = bm;
            // Centres the target on the first corner. For example, a 1920-wide screen, a margin of
            // 0.1 and a 32-pixel target give a left edge of 192 - 16 = 176.
            target.Location = new Point((int)(screenWidth * calibrationMargin) - target.Width / 2, (int)(screenHeight * calibrationMargin) - target.Height / 2);
            DisplayText = new Label();
            DisplayText.AutoSize = true;
            // ChangeFontSize returns a new bold font at twice the label's default size.
            DisplayText.Font = ChangeFontSize(DisplayText.Font, DisplayText.Font.Size * 2);
            DisplayText.Text = Msg_Calibration;
            DisplayText.Width = DisplayText.Text.Length * DisplayText.Font.Height;
            // The label's left edge lines up with the target's, and it is centred vertically on
            // the screen.
            DisplayText.Location = new Point((int)(screenWidth * calibrationMargin) - target.Width / 2, (int)(screenHeight / 2f - (DisplayText.Size.Height / 2)));
            CalibrationForm.Controls.Add(DisplayText);
            CalibrationForm.Controls.Add(target);
            CalibrationForm.KeyDown += new System.Windows.Forms.KeyEventHandler(CalibrationForm_KeyDown);
            CalibrationForm.Show();
            // The working area is read after Show, once the form has a screen; the form is then
            // placed at 0,0 at that size.
            WorkingArea = Screen.GetWorkingArea(CalibrationForm);
            CalibrationForm.Left = 0;
            CalibrationForm.Top = 0;
            CalibrationForm.Size = new Size(WorkingArea.Width, WorkingArea.Height);
            CalibrationForm.TopMost = true;
            // State 1 must be set before doCalibration, which records the first destination for
            // it.
            IntoCalibration = true;
            cursorControl = false;
            calibrationState = 1;
            doCalibration();
        }

        /// <summary>
        /// Does nothing without a calibration form. States 1 to 4 store the screen point for corner
        /// index state - 1 and move the target there; state 0 is a no-op; state 5 finishes.
        /// </summary>
        public void doCalibration()
        {
            if (CalibrationForm == null)
            {
                return;
            }
            float calibrationX = 0;
            float calibrationY = 0;
            switch (calibrationState)
            {
                case 0:
                    break;
                case 1: //left-up corner
                    // Cases 1, 3 and 4 truncate the margin offset to whole pixels, while case 2
                    // keeps the fraction. For example, a width of 1366 with a margin of 0.1 gives
                    // 1366 - 136.6 = 1229.4 in case 2 but 1366 - 136 = 1230 in case 4.
                    calibrationX = (int)(screenWidth * calibrationMargin);
                    calibrationY = (int)(screenHeight * calibrationMargin);
                    moveTarget();
                    dstX[calibrationState - 1] = calibrationX;
                    dstY[calibrationState - 1] = calibrationY;
                    break;
                case 2: //right-up corner
                    calibrationX = (float)screenWidth - screenWidth * calibrationMargin;
                    calibrationY = (int)(screenHeight * calibrationMargin);
                    moveTarget();
                    dstX[calibrationState - 1] = calibrationX;
                    dstY[calibrationState - 1] = calibrationY;
                    break;
                case 3: //left-bottom corner
                    calibrationX = (int)(screenWidth * calibrationMargin);
                    calibrationY = screenHeight - (int)(screenHeight * calibrationMargin);
                    moveTarget();
                    dstX[calibrationState - 1] = calibrationX;
                    dstY[calibrationState - 1] = calibrationY;
                    break;
                case 4: //right-bottom corner
                    calibrationX = screenWidth - (int)(screenWidth * calibrationMargin);
                    calibrationY = screenHeight - (int)(screenHeight * calibrationMargin);
                    moveTarget();
                    dstX[calibrationState - 1] = calibrationX;
                    dstY[calibrationState - 1] = calibrationY;
                    break;
                case 5:

                    // State 5 runs after the fourth corner is accepted. Destinations and sources
                    // must both be set before computeWarp, and they use the same corner order.
                    Cursor.Show();
                    IntPtr hWnd = Win32Api.FindWindow(null, "LightPenIII");
                    Win32Api.SendMessage(hWnd, WM_ReStart, IntPtr.Zero, IntPtr.Zero);
                    warper.setDestination(dstX[0], dstY[0],
                                          dstX[1], dstY[1],
                                           dstX[2], dstY[2],
                                            dstX[3], dstY[3]);
                    warper.setSource(srcX[0], srcY[0],
                                     srcX[1], srcY[1],
                                     srcX[2], srcY[2],
                                     srcX[3], srcY[3]);
                    warper.computeWarp();


                    // The form is closed before saveCalibrationData opens its modal notice, so the
                    // notice is not hidden behind the topmost target screen.
                    CalibrationForm.Close();
                    CalibrationForm.Dispose();
                    saveCalibrationData();
                    UpdateToPreviewForm();
                    UpdateTrackingUtilization();
                    // cursorControl and the menu are restored only after the warp and save, so pen
                    // input drives the cursor only once the new mapping is in place.
                    cursorControl = true;
                    IntoCalibration = false;
                    notifyIcon1.ContextMenuStrip.Enabled = true;
                    StartHID();
                    break;
            }
        }

        /// <summary>
        /// Stores the current x, y as the source point for the corner being shown. In state 1 the
        /// point is always accepted. In the other states the sample overwrites the same slot and
        /// the state stays put unless it is far enough from the previous corner. States 0 and 5
        /// ignore samples.
        /// </summary>
        private void takeCalibrationPoint()
        {
            switch (calibrationState)
            {
                case 1:
                    srcX[calibrationState - 1] = (float)x;
                    srcY[calibrationState - 1] = (float)y;
                    calibrationState = 2;
                    doCalibration();
                    break;
                case 2:
                    srcX[calibrationState - 1] = (float)x;
                    srcY[calibrationState - 1] = (float)y;
                    // Top-right must differ in X from top-left by more than a third of the screen
                    // width; with a width of 1920 that means more than 640.
                    if (Math.Abs(srcX[calibrationState - 2] - srcX[calibrationState - 1]) > (screenWidth / 3))
                    {
                        calibrationState = 3;
                        doCalibration();
                    }
                    break;
                case 3:
                    srcX[calibrationState - 1] = (float)x;
                    srcY[calibrationState - 1] = (float)y;
                    // Bottom-left is checked against top-right, in Y, against half the screen
                    // height; with a height of 1080 that means more than 540.
                    if (Math.Abs(srcY[calibrationState - 2] - srcY[calibrationState - 1]) > (screenHeight / 2))
                    {
                        calibrationState = 4;
                        doCalibration();
                    }
                    break;
                case 4:
                    srcX[calibrationState - 1] = (float)x;
                    srcY[calibrationState - 1] = (float)y;
                    // Bottom-right must differ in X from bottom-left by more than a third of the
                    // screen width.
                    if (Math.Abs(srcX[calibrationState - 2] - srcX[calibrationState - 1]) > (screenWidth / 3))
                    {
                        calibrationState = 5;
                        doCalibration();
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the mapping from stored data. Whatever srcX/srcY hold after readFlash become
        /// the sources, and the destinations are recomputed from the margin in the same corner
        /// order without truncation.
        /// </summary>
        public void loadCalibrationData()
        {
            readFlash();
            UpdateToPreviewForm();
            warper.setDestination(screenWidth * calibrationMargin, screenHeight * calibrationMargin,
                        screenWidth * (1 - calibrationMargin), screenHeight * calibrationMargin,
                        screenWidth * calibrationMargin, screenHeight * (1 - calibrationMargin),
                        screenWidth * (1 - calibrationMargin), screenHeight * (1 - calibrationMargin));   // target area
            warper.setSource(srcX[0], srcY[0],
                             srcX[1], srcY[1],
                             srcX[2], srcY[2],
                             srcX[3], srcY[3]);
            warper.computeWarp();
            cursorControl = true;
            UpdateTrackingUtilization();
        }

        /// <summary>
        /// Derives preview overlay points from the captured corners. Sources are divided by 8 into
        /// preview coordinates, and each corner gets a reference point pushed outward by 30% of the
        /// adjacent side lengths. Chkpts1 gets the same offsets at full scale.
        /// </summary>
        public void UpdateToPreviewForm()
        {
            float MultiIndex = 0.3f;

            PreviewForm.SourcePoint0 = new System.Drawing.Point((int)(srcX[0] / 8), (int)(srcY[0] / 8));
            PreviewForm.SourcePoint1 = new System.Drawing.Point((int)(srcX[1] / 8), (int)(srcY[1] / 8));
            PreviewForm.SourcePoint2 = new System.Drawing.Point((int)(srcX[2] / 8), (int)(srcY[2] / 8));
            PreviewForm.SourcePoint3 = new System.Drawing.Point((int)(srcX[3] / 8), (int)(srcY[3] / 8));

            // Side lengths in preview units: top is points 0-1, bottom 2-3, left 0-2, right 1-3.
            int topWidth, bottomWidth, leftHeight, rightHeight;//201806016 get width&height of rectangle area

            topWidth = Math.Abs((PreviewForm.SourcePoint0.X) - (PreviewForm.SourcePoint1.X));
            bottomWidth = Math.Abs((PreviewForm.SourcePoint2.X) - (PreviewForm.SourcePoint3.X));
            leftHeight = Math.Abs((PreviewForm.SourcePoint0.Y) - (PreviewForm.SourcePoint2.Y));
            rightHeight = Math.Abs((PreviewForm.SourcePoint1.Y) - (PreviewForm.SourcePoint3.Y));


            // The four conditions cover every combination of point 0 being above or below point 2
            // and left or right of point 3, so exactly one branch runs on every call. The signs
            // flip per branch so the offsets point away from the opposite corners even when the
            // captured corners are mirrored.
            if (((PreviewForm.SourcePoint0.Y) <= (PreviewForm.SourcePoint2.Y)) && ((PreviewForm.SourcePoint0.X) <= (PreviewForm.SourcePoint3.X)))//[1]<[2]<[4]<[3]
            {
                // Worked case: srcX[0] = 80 and srcX[1] = 720 give preview X values 10 and 90,
                // topWidth 80, offset (int)(80 * 0.3) = 24, so point 0 goes to X = -14 and point 1
                // to X = 114.
                PreviewForm.ReferenceSourcePoint0 = new System.Drawing.Point((int)(srcX[0] / 8) - (int)(topWidth * MultiIndex), (int)(srcY[0] / 8) - (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint1 = new System.Drawing.Point((int)(srcX[1] / 8) + (int)(topWidth * MultiIndex), (int)(srcY[1] / 8) - (int)(rightHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint2 = new System.Drawing.Point((int)(srcX[2] / 8) - (int)(bottomWidth * MultiIndex), (int)(srcY[2] / 8) + (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint3 = new System.Drawing.Point((int)(srcX[3] / 8) + (int)(bottomWidth * MultiIndex), (int)(srcY[3] / 8) + (int)(rightHeight * MultiIndex));
                // Chkpts1 uses full-scale differences, and its order runs around the
                // quadrilateral: index 2 comes from corner 3 and index 3 from corner 2. With srcX
                // 80 and 720 the X offset is 192, so Chkpts1[0].X = -112.
                Chkpts1[0].X = (int)srcX[0] - (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[0].Y = (int)srcY[0] - (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
                Chkpts1[1].X = (int)srcX[1] + (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[1].Y = (int)srcY[1] - (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[2].X = (int)srcX[3] + (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[2].Y = (int)srcY[3] + (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[3].X = (int)srcX[2] - (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[3].Y = (int)srcY[2] + (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
            }
            else if (((PreviewForm.SourcePoint0.Y) <= (PreviewForm.SourcePoint2.Y)) && ((PreviewForm.SourcePoint0.X) > (PreviewForm.SourcePoint3.X)))//[1]<[2]<[3]<[4]
            {
                PreviewForm.ReferenceSourcePoint0 = new System.Drawing.Point((int)(srcX[0] / 8) + (int)(topWidth * MultiIndex), (int)(srcY[0] / 8) - (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint1 = new System.Drawing.Point((int)(srcX[1] / 8) - (int)(topWidth * MultiIndex), (int)(srcY[1] / 8) - (int)(rightHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint2 = new System.Drawing.Point((int)(srcX[2] / 8) + (int)(bottomWidth * MultiIndex), (int)(srcY[2] / 8) + (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint3 = new System.Drawing.Point((int)(srcX[3] / 8) - (int)(bottomWidth * MultiIndex), (int)(srcY[3] / 8) + (int)(rightHeight * MultiIndex));
                Chkpts1[0].X = (int)srcX[0] + (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[0].Y = (int)srcY[0] - (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
                Chkpts1[1].X = (int)srcX[1] - (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[1].Y = (int)srcY[1] - (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[2].X = (int)srcX[3] - (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[2].Y = (int)srcY[3] + (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[3].X = (int)srcX[2] + (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[3].Y = (int)srcY[2] + (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
            }
            else if (((PreviewForm.SourcePoint0.Y) > (PreviewForm.SourcePoint2.Y)) && ((PreviewForm.SourcePoint0.X) <= (PreviewForm.SourcePoint3.X)))//[2]<[1]<[4]<[3]
            {
                PreviewForm.ReferenceSourcePoint0 = new System.Drawing.Point((int)(srcX[0] / 8) - (int)(topWidth * MultiIndex), (int)(srcY[0] / 8) + (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint1 = new System.Drawing.Point((int)(srcX[1] / 8) + (int)(topWidth * MultiIndex), (int)(srcY[1] / 8) + (int)(rightHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint2 = new System.Drawing.Point((int)(srcX[2] / 8) - (int)(bottomWidth * MultiIndex), (int)(srcY[2] / 8) - (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint3 = new System.Drawing.Point((int)(srcX[3] / 8) + (int)(bottomWidth * MultiIndex), (int)(srcY[3] / 8) - (int)(rightHeight * MultiIndex));
                Chkpts1[0].X = (int)srcX[0] - (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[0].Y = (int)srcY[0] + (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
                Chkpts1[1].X = (int)srcX[1] + (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[1].Y = (int)srcY[1] + (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[2].X = (int)srcX[3] + (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[2].Y = (int)srcY[3] - (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[3].X = (int)srcX[2] - (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[3].Y = (int)srcY[2] - (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
            }
            else if (((PreviewForm.SourcePoint0.Y) > (PreviewForm.SourcePoint2.Y)) && ((PreviewForm.SourcePoint0.X) > (PreviewForm.SourcePoint3.X)))//[2]<[1]<[3]<[4]
            {
                PreviewForm.ReferenceSourcePoint0 = new System.Drawing.Point((int)(srcX[0] / 8) + (int)(topWidth * MultiIndex), (int)(srcY[0] / 8) + (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint1 = new System.Drawing.Point((int)(srcX[1] / 8) - (int)(topWidth * MultiIndex), (int)(srcY[1] / 8) + (int)(rightHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint2 = new System.Drawing.Point((int)(srcX[2] / 8) + (int)(bottomWidth * MultiIndex), (int)(srcY[2] / 8) - (int)(leftHeight * MultiIndex));
                PreviewForm.ReferenceSourcePoint3 = new System.Drawing.Point((int)(srcX[3] / 8) - (int)(bottomWidth * MultiIndex), (int)(srcY[3] / 8) - (int)(rightHeight * MultiIndex));
                Chkpts1[0].X = (int)srcX[0] + (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[0].Y = (int)srcY[0] + (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
                Chkpts1[1].X = (int)srcX[1] - (int)(Math.Abs((srcX[0]) - (srcX[1])) * MultiIndex);
                Chkpts1[1].Y = (int)srcY[1] + (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[2].X = (int)srcX[3] - (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[2].Y = (int)srcY[3] - (int)(Math.Abs((srcY[1]) - (srcY[3])) * MultiIndex);
                Chkpts1[3].X = (int)srcX[2] + (int)(Math.Abs((srcX[2]) - (srcX[3])) * MultiIndex);
                Chkpts1[3].Y = (int)srcY[2] - (int)(Math.Abs((srcY[0]) - (srcY[2])) * MultiIndex);
            }

        }

        /// <summary>
        /// Shows the finish notice modally, so the flash write only starts after the user closes
        /// it. btn_writeFlash_Click gets null sender and args, so it must not depend on them.
        /// </summary>
        public void saveCalibrationData()
        {
            DetectInterfereForm warningWindow = new DetectInterfereForm();
            warningWindow.Text = Msg_CalibrationFinishTitle;
            warningWindow.timer1.Interval = 1000;
            warningWindow.Width = 200;
            warningWindow.Label_Warning.Text = Msg_CalibrationFinish;
            // Centres the label horizontally in the 200-wide window and places it a third of the
            // way down.
            warningWindow.Label_Warning.Location = new System.Drawing.Point((warningWindow.Width - warningWindow.Label_Warning.Width) / 2, (warningWindow.Height) / 3);
            warningWindow.ShowDialog();
            btn_writeFlash_Click(null, null);
        }


        /// <summary>
        /// Returns the captured quadrilateral's area as a percentage of the sensor area inside the
        /// margins.
        /// </summary>
        private float UpdateTrackingUtilization()
        {
            float trackingUtilization = 0;


            // With margin m the reference area is (1 - 2m)^2 of the sensor, for example 0.64 of it
            // at m = 0.1. A margin of 0.5 makes it zero, and the float division then yields
            // infinity or NaN.
            float TotalAreaPixelsNumber = (1 - 2 * calibrationMargin) * SensorWidth * (1 - 2 * calibrationMargin) * SensorHeight;
            // Half the absolute cross product of the diagonals (corner 1 to 2 and corner 0 to 3)
            // gives the quadrilateral's area. For corners (0,0), (100,0), (0,100), (100,100) this
            // is 0.5 * |100 * -100 - (-100) * (-100)| = 10000.
            float ValidTrackingAreaPixelsNumber = 0.5f * Math.Abs((srcX[1] - srcX[2]) * (srcY[0] - srcY[3]) - (srcX[0] - srcX[3]) * (srcY[1] - srcY[2]));
            trackingUtilization = ValidTrackingAreaPixelsNumber / TotalAreaPixelsNumber * 100;
            return trackingUtilization;
        }

        private void CalibrationForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Cancelling restores the cursor, the pen program and the menu, and resets the state
            // to 0 so that late samples are ignored.
            if (e.KeyCode == Keys.Escape)
            {
                System.Windows.Forms.Cursor.Show();

                IntPtr hWnd = Win32Api.FindWindow(null, "LightPenIII");
                Win32Api.SendMessage(hWnd, WM_ReStart, IntPtr.Zero, IntPtr.Zero);
                Cursor.Show();
                notifyIcon1.ContextMenuStrip.Enabled = true;
                CalibrationForm.Close();
                CalibrationForm.Dispose();
                cursorControl = true;
                IntoCalibration = false;
                // HID is restarted only if the switch back to NormalMode succeeded.
                if (ModeSwitch(Win32Api.HIDMagicNumber.NormalMode))
                {
                    StartHID();
                }
                calibrationState = 0;
            }
        }

        /// <summary>
        /// Animates the target to the corner for states 2 to 4, centring it on that corner. With a
        /// width of 1920, a margin of 0.1 and a 32-pixel target, state 2 moves it to X = 1920 -
        /// (192 + 16) = 1712, whose centre 1728 matches the stored destination. State 1 has no case
        /// because Calibration_Click already placed the target there.
        /// </summary>
        private void moveTarget()
        {
            if (pointcount < 4)
            {
                switch (calibrationState)
                {
                    case 2:
                        tween1.startTweenEvent(target, (int)(screenWidth - (screenWidth * calibrationMargin + target.Width / 2)), (int)(screenHeight * calibrationMargin) - target.Height / 2, "easeoutexpo", 60);
                        break;
                    case 3:
                        tween1.startTweenEvent(target, (int)(screenWidth * calibrationMargin - target.Width / 2), (int)(screenHeight - (screenHeight * calibrationMargin + target.Height / 2)), "easeoutexpo", 60);
                        break;
                    case 4:
                        tween1.startTweenEvent(target, (int)(screenWidth - (screenWidth * calibrationMargin + target.Width / 2)), (int)(screenHeight - (screenHeight * calibrationMargin + target.Height / 2)), "easeoutexpo", 60);
                        break;
                }
                if (pointcountrow == 2)
                {
                    pointcountrow = 0;
                    pointcountcol++;
                }
            }
        }

        /// <summary>
        /// Returns the given font unchanged when it is null or already at the requested size.
        /// Otherwise it returns a new bold font with the same name, unit and GDI settings, which
        /// the caller then owns.
        /// </summary>
        public static Font ChangeFontSize(Font font, float fontSize)
        {
            if (font != null)
            {
                float size = font.Size;
                if (size != fontSize)
                {
                    font = new Font(font.Name, fontSize, FontStyle.Bold, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
                }
            }
            return font;
        }



        /// <summary>
        /// Opens the preview window non-modally. The exposure is saved for restoring on close, the
        /// device goes from Pause to ProductionTest, and the first image is read before the timer
        /// starts refreshing it.
        /// </summary>
        private void PreviewWindow_Click(object sender, EventArgs e)
        {

            notifyIcon1.ContextMenuStrip.Enabled = false;

            tempPreviewExposureValue = numeric_exposure.Value;
            numeric_exposure.Value = 23;

            b_IsPreviewOn = true;
            ModeSwitch(Win32Api.HIDMagicNumber.Pause);
            previewDialog = new PreviewForm();
            // With detectFlag set, the detect message and warning are hidden and the window is
            // shortened by five Exit-button heights, with Exit docked at the bottom.
            if (detectFlag)
            {
                previewDialog.Msg_Detect.Visible = false;
                previewDialog.richTextBox_Warrning.Visible = false;
                previewDialog.Height -= (previewDialog.btn_Exit.Height) * 5;
                previewDialog.btn_Exit.Dock = DockStyle.Bottom;
            }
            previewDialog.Msg_Detect.Click += previewform_Msg_Detect_Click;
            previewDialog.FormClosed += new System.Windows.Forms.FormClosedEventHandler(previewDialog_FormClosed);
            previewDialog.btn_Exit.Click += previewform_btn_Exit_Click;
            ModeSwitch(Win32Api.HIDMagicNumber.ProductionTest);
            LoadShrunkImage();
            // A WinForms timer ticks on the UI thread, at its default 100 ms interval since none
            // is set here.
            imagetimer = new System.Windows.Forms.Timer();
            imagetimer.Tick += imagetimer_Tick;
            imagetimer.Enabled = true;
            imagetimer.Start();
            previewDialog.Show();
        }

        /// <summary>
        /// Stops refreshing and returns the device to NormalMode. Close raises
        /// previewDialog_FormClosed, which restores the exposure and menu and repeats the device
        /// listing and mode switch before StartHID runs here.
        /// </summary>
        private void previewform_Msg_Detect_Click(object sender, EventArgs e)
        {
            b_IsPreviewOn = false;
            imagetimer.Enabled = false;
            imagetimer.Stop();
            Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, false, false, 2);
            ModeSwitch(Win32Api.HIDMagicNumber.NormalMode);
            previewDialog.Close();
            StartHID();
        }

        /// <summary>
        /// Each tick re-lists the device and re-enters ProductionTest before reading. If the switch
        /// fails, the read/write thread is stopped and the application restarts: after the user's
        /// OK while the device is on, or at once when it is off.
        /// </summary>
        private void imagetimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, false, false, 2);
                if (ModeSwitch(Win32Api.HIDMagicNumber.ProductionTest))
                {
                    LoadShrunkImage();
                }
                else
                {
                    if (Read_Write_Thread.IsAlive)
                    {
                        Read_Write_Thread.Abort();
                    }
                    // The message box pumps messages, so the timer keeps ticking while it is open;
                    // finding a window with its title prevents a second box from stacking on each
                    // tick.
                    IntPtr hWnd = FindWindow(null, "USB Info.");
                    if (hWnd == IntPtr.Zero && b_IsDeviceOn == true)
                    {
                        System.Windows.Forms.DialogResult Result = MessageBox.Show(USBErrorStr, "USB Info.", System.Windows.Forms.MessageBoxButtons.OK);
                        if (Result == System.Windows.Forms.DialogResult.OK)
                        {
                            this.notifyIcon1.Visible = false;
                            Program.Run.Close();
                            // Restart launches a new instance, and the current process is then
                            // killed so it does not linger. All exceptions in the tick are
                            // swallowed, so the timer keeps running.
                            System.Windows.Forms.Application.Restart();
                            Process Kill = Process.GetCurrentProcess();
                            Kill.Kill();
                        }
                    }
                    if (b_IsDeviceOn == false)
                    {
                        notifyIcon1.Visible = false;
                        Program.Run.Close();
                        Application.Restart();
                        Process Kill = Process.GetCurrentProcess();
                        Kill.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on every close path. It restores the menu and the saved exposure, stops the timer
        /// and puts the device back in NormalMode.
        /// </summary>
        private void previewDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            notifyIcon1.ContextMenuStrip.Enabled = true;
            numeric_exposure.Value = tempPreviewExposureValue;

            b_IsPreviewOn = false;
            imagetimer.Enabled = false;
            imagetimer.Stop();
            Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, false, false, 2);
            ModeSwitch(Win32Api.HIDMagicNumber.NormalMode);
        }

        /// <summary>
        /// Builds a grey preview from 80 reports of 60 bytes, for 80 x 60 = 4800 pixels. Bytes 1 to
        /// 60 of a report are written one per column, and each time the column count reaches 80 it
        /// wraps to the next row up.
        /// </summary>
        private void LoadShrunkImage()
        {
            int IoCount = 0;   // 讀取資料(端點輸入(In))數目
            Byte[] inBuffer = new Byte[64];  //儲存讀取資料 
            int imageCols = 0;
            int imageRows = 59;
            Win32Api.OVERLAPPED HIDOverlapped = new Win32Api.OVERLAPPED();
            HIDOverlapped.Offset = 0;
            HIDOverlapped.OffsetHigh = 0;
            {
                imageCols = 0;
                imageRows = 59;
                Color color;
                // 81 x 61 leaves room for the extra column and row that the 2x2 write adds at
                // column 79 and row 59.
                Bitmap BMP = new Bitmap(81, 61, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // The counter only advances on reports whose first byte is 4, so other reports are
                // skipped. A failed read (the device gone) ends the picture where it is.
                for (int i = 0; i < 80;)
                {
                    if (!Win32Api.ReadFile(OpenHIDHandle, inBuffer, 64, out IoCount, ref HIDOverlapped))
                        break;
                    if (inBuffer[0] == 4)
                    {
                        i++;

                        for (int j = 1; j <= 60; ++j)
                        {
                            color = System.Drawing.Color.FromArgb(255, inBuffer[j], inBuffer[j], inBuffer[j]);
                            BMP.SetPixel(imageCols, imageRows, color);
                            BMP.SetPixel(imageCols + 1, imageRows, color);
                            BMP.SetPixel(imageCols, imageRows + 1, color);
                            BMP.SetPixel(imageCols + 1, imageRows + 1, color);
                            imageCols++;
                            if (imageCols == 80)
                            {
                                imageCols = 0;
                                imageRows--;
                            }
                        }
                    }
                }

                // Rows were filled from the bottom up. Rotate180FlipX equals a vertical flip, so
                // the first row read ends up at the top.
                BMP.RotateFlip(RotateFlipType.Rotate180FlipX);
                // The old image is disposed only after the PictureBox holds the new one, so it
                // never paints a disposed bitmap.
                Image oldImage = previewDialog.pictureBox1.Image;
                previewDialog.pictureBox1.Image = BMP;
                if (oldImage != null)
                    oldImage.Dispose();
                previewDialog.pictureBox1.Refresh();
            }
        }

        /// <summary>
        /// Without detectFlag, Exit ends the whole process: the tray icon is hidden and disposed,
        /// hotkey 111 is unregistered, and Environment.Exit terminates. With it, the timer is
        /// disposed, the device returns to NormalMode and the preview closes, which also raises
        /// previewDialog_FormClosed.
        /// </summary>
        private void previewform_btn_Exit_Click(object sender, EventArgs e)
        {
            if (!detectFlag)
            {
                if (notifyIcon1.Icon != null)
                {
                    notifyIcon1.Visible = false;
                    notifyIcon1.Icon.Dispose();
                }
                HotKey.UnRegKey(this.Handle, 111);
                Environment.Exit(Environment.ExitCode);
                Application.Exit();
            }
            notifyIcon1.ContextMenuStrip.Enabled = true;
            imagetimer.Dispose();
            Thread.Sleep(0);
            ListForHidDevice(CompareDevice, DeviceType_List.Text, Win32Api.GENERIC_READ | Win32Api.GENERIC_WRITE, Win32Api.FILE_SHARE_READ | Win32Api.FILE_SHARE_WRITE, false, false, 2);
            ModeSwitch(Win32Api.HIDMagicNumber.NormalMode);
            previewDialog.Close();
        }

        /// <summary>
        /// Disables the tray menu while the About box is open; only btn_OK_Click, wired to the
        /// box's OK button, enables it again.
        /// </summary>
        private void About_Click(object sender, EventArgs e)
        {
            contextMenuStrip1.Update();
            notifyIcon1.ContextMenuStrip.Enabled = false;
            About_Dlg aboutBox = new About_Dlg();

            aboutBox.btn_OK.Click += btn_OK_Click;
            aboutBox.ShowDialog();
        }
        private void btn_OK_Click(object sender, System.EventArgs e)
        {
            notifyIcon1.ContextMenuStrip.Enabled = true;
        }

        /// <summary>
        /// Exit is refused silently while a window titled "SP driver" exists. Otherwise the tray
        /// icon is hidden, hotkey 111 is unregistered with the same id used to register it, and the
        /// process ends.
        /// </summary>
        private void Exit_Click(object sender, System.EventArgs e)
        {
            IntPtr hWnd = Win32Api.FindWindow(null, "SP driver");

            if (hWnd != IntPtr.Zero)
                return;

            notifyIcon1.Visible = false;
            HotKey.UnRegKey(this.Handle, 111);
            Environment.Exit(Environment.ExitCode);
            Application.Exit();
        }

        /// <summary>
        /// CreateParams is read when the window handle is created, so these styles apply to each
        /// new handle. WS_EX_NOACTIVATE is ORed into the extended style and CP_NOCLOSE_BUTTON into
        /// the class style.
        /// </summary>
        protected override CreateParams CreateParams//not focus
        {
            get
            {
                CreateParams cParms = base.CreateParams;
                cParms.ExStyle |= WS_EX_NOACTIVATE;
                cParms.ClassStyle = cParms.ClassStyle | CP_NOCLOSE_BUTTON;
                return cParms;
            }
        }

        private void contextMenuStrip1_MouseLeave(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Right clicks are left to NotifyIcon's own handling, which already opens the menu.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // NotifyIcon shows its menu only on right click. Calling its non-public
                // ShowContextMenu makes a left click open the menu too; where NotifyIcon has no
                // such method (Mono), the icon's own menu is shown at the cursor.
                System.Reflection.MethodInfo methodInfo = typeof(NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (methodInfo != null)
                    methodInfo.Invoke(this.notifyIcon1, null);
                else
                    this.notifyIcon1.ContextMenuStrip.Show(Cursor.Position);
            }
        }

        /// <summary>
        /// The two setting items act as a pair of options: each sets TouchDeviceFlag and checks
        /// itself while unchecking the other.
        /// </summary>
        private void toolStripSettingMenuItem1_Click(object sender, EventArgs e)
        {
            TouchDeviceFlag = false;
            toolStripSettingMenuItem1.Checked = true;
            toolStripSettingMenuItem2.Checked = false;
        }

        private void toolStripSettingMenuItem2_Click(object sender, EventArgs e)
        {
            TouchDeviceFlag = true;
            toolStripSettingMenuItem1.Checked = false;
            toolStripSettingMenuItem2.Checked = true;
        }

        private void RangecheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Showflag is static on PreviewForm, so the choice applies to any preview window, open
            // or opened later.
            PreviewForm.Showflag = (RangecheckBox.Checked == true);
        }
    }



}
