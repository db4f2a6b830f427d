/*
 * Turns each pen report into system input, keeping per-stroke state in fields between calls. A
 * report is decoded, filtered by area and spacing, and warped to screen pixels. It is then handled
 * by the first-frame code of a stroke, by the tracking code on later frames, or by the lift code
 * once no point is left. The first frame sets cursorControl and touchDown or buttonDown. Later
 * frames rely on the ePoint lists, penNUse flags and pNLastPoint positions that earlier frames
 * filled, and the lift code sends releases or edge-swipe messages and clears that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Management;

namespace ObdaNor
{
    public partial class LightPenForm : Form
    {
        /// <summary>
        /// Handles one input report from the pen device. In touch mode it turns it into multi-touch
        /// output reports for the virtual touch device; otherwise it turns it into SendInput mouse
        /// events. When MouseorPoint is set, the points go to the drawing application instead. A
        /// report counts as pen data only when byte 0 is 1. Byte 2 holds the number of pens. Each
        /// pen takes 6 bytes starting at byte 3, and X and Y are 16-bit little-endian values in the
        /// first four of those bytes.
        /// </summary>
        public void ShowHIDData(byte[] buffer)
        {


            // s collects this call's debug text. s2 is a local that starts empty on every call, so
            // the later s2 != s tests pass whenever s holds text. By then s always holds at least
            // the Count: part.
            String s = String.Empty;
            String s2 = String.Empty;
            uint byteswritten = 0;
            // The output report is sized from the device capabilities and is reused for every
            // WriteFile in this call. Bytes that one write sets and the next leaves alone carry
            // over into the next report.
            byte[] FullReportBuffer = new byte[OpenCapabilities.OutputReportByteLength];
            // Slots 2 to 5 stay 0 when fewer pens are valid. Later code still reads them, for
            // example in the clamping and in the edge checks.
            float tempX1 = 0, tempY1 = 0, tempX2 = 0, tempY2 = 0, tempX3 = 0, tempY3 = 0, tempX4 = 0, tempY4 = 0, tempX5 = 0, tempY5 = 0;
            // pen holds the raw slot positions from the report. penData holds only the accepted
            // ones, packed from index 0 so that validPenCount indexes the next free entry.
            Point[] pen = new Point[5];
            Point[] penData = new Point[5];
            // validPenCount is a byte, so it can be stored straight back into buffer[2] without a
            // cast. The loop bounds keep it at 5 or less.
            byte validPenCount = 0;

            // This is the touch device path. The branch for byte 0 equal to 1 without a touch
            // device is further down.
            if (buffer[0] == 1 && TouchDeviceFlag)
            {
                // Every report with byte 0 equal to 1 replaces the tray icon with a newly loaded
                // Connect.ico. The old icon is disposed only after the NotifyIcon holds the new
                // one, so the tray never points at a disposed icon.
                Icon oldIcon = notifyIcon1.Icon;
                notifyIcon1.Icon = new Icon(this.GetType(), "Connect.ico");
                oldIcon.Dispose();

                // With a device count of 0 nothing is decoded and s stays empty. The test on
                // buffer[2] below then fails, and the lift code at the end of this path runs.
                if (buffer[2] > 0)
                {
                    // During calibration the report is not filtered. The calibration branch below
                    // reads slot 0 straight from the buffer.
                    if (!IntoCalibration)
                    {

                        // The device's own count is logged in parentheses before filtering, and
                        // the filtered count follows as Count:. A report of three pens with one
                        // dropped therefore logs (3)Count:2.
                        s += "(" + buffer[2] + ")";

                        // Each value is little-endian: low byte + high byte * 256. For example,
                        // bytes 0x80 and 0x07 give 128 + 7*256 = 1920.
                        pen[0].X = buffer[3] + buffer[4] * 256;
                        pen[0].Y = buffer[5] + buffer[6] * 256;

                        // Slot n starts at byte 3 + 6n: slot 1 at byte 9, slot 2 at 15, slot 3 at
                        // 21 and slot 4 at 27. Within a slot the first four bytes are X and Y, and
                        // the last two are not read here.
                        pen[1].X = buffer[9] + buffer[10] * 256;
                        pen[1].Y = buffer[11] + buffer[12] * 256;

                        pen[2].X = buffer[15] + buffer[16] * 256;
                        pen[2].Y = buffer[17] + buffer[18] * 256;

                        pen[3].X = buffer[21] + buffer[22] * 256;
                        pen[3].Y = buffer[23] + buffer[24] * 256;

                        pen[4].X = buffer[27] + buffer[28] * 256;
                        // All five slots are decoded on every report, so the buffer must hold at
                        // least 31 bytes even when it reports a single pen.
                        pen[4].Y = buffer[29] + buffer[30] * 256;

                        // Only the first buffer[2] slots, and no more than the five a report
                        // holds (the no-pen codes 253 and 255 are larger), are examined. Slots
                        // past the reported count are decoded above but never used.
                        for (int i = 0; i < buffer[2] && i < pen.Length; i++)
                        {
                            // Points outside the active area are dropped and do not count toward
                            // validPenCount.
                            if (checkPointInArea(pen[i].X, pen[i].Y))
                            {
                                // validPenCount can grow at most once per loop pass, so it never
                                // exceeds i. This index therefore stays within penData's five
                                // entries whatever maxPointCount is.
                                penData[validPenCount].X = pen[i].X;
                                penData[validPenCount].Y = pen[i].Y;

                                pen[i].X = pen[i].Y = 0;

                                // A new point is kept only if it is farther than fingerDistance
                                // from the previously accepted point. Otherwise its penData entry
                                // is written over by the next candidate. Only the immediately
                                // preceding accepted point is compared, not every earlier one.
                                if (validPenCount != 0)
                                {
                                    // For example, an accepted point at (100,100) and a candidate
                                    // at (103,104) are 5 apart. With fingerDistance 10 the
                                    // candidate is not counted, and the next accepted point
                                    // overwrites its entry.
                                    double distance = Math.Sqrt(Math.Pow((penData[validPenCount].X - penData[validPenCount - 1].X), 2.0) + Math.Pow((penData[validPenCount].Y - penData[validPenCount - 1].Y), 2.0));

                                    // The test is strict, so a point exactly fingerDistance away
                                    // is also dropped.
                                    if (distance > fingerDistance)
                                    {
                                        validPenCount++;
                                    }
                                }
                                else
                                    validPenCount++;
                            }

                            // The cap is maxPointCount in touch mode. The mouse path below uses a
                            // fixed 5.
                            if (validPenCount >= maxPointCount)
                                break;
                        }

                        // The pen count is written back into the report. From here on, buffer[2]
                        // means the number of filtered pens, not the count the device reported.
                        buffer[2] = validPenCount;
                    }
                    // In calibration the filter block is skipped, so this logs the count the
                    // device sent.
                    s += "Count:" + buffer[2];
                }
                // buffer[2] is tested again because filtering may have brought it down to 0. A
                // count of 0 goes to the release branch at the end of this path.
                if (buffer[2] > 0)
                {
                    // Calibration uses the raw slot 0 position with no warp applied, so the
                    // calibration points are stored in device coordinates.
                    if (IntoCalibration)
                    {
                        // Only slot 0 is used in calibration, whatever count the device reports. x
                        // and y are fields, so this raw position is still set when
                        // takeCalibrationPoint runs further down in this call.
                        x = buffer[3] + buffer[4] * 256;
                        y = buffer[5] + buffer[6] * 256;
                    }
                    else
                    {
                        // In every branch below, penData is copied into the x..y5 fields and then
                        // warped into screen coordinates in tempX/tempY. The temps are set first
                        // and passed by ref, so warp reads or overwrites them in place.
                        if (buffer[2] == 1)
                        {
                            // Because x and y are fields, after this frame they still hold pen 1's
                            // raw device position, while tempX1 and tempY1 hold the warped one.
                            x = penData[0].X;
                            y = penData[0].Y;
                            tempX1 = x;
                            tempY1 = y;

                            warper.warp(x, y, ref tempX1, ref tempY1);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 2)
                        {
                            // penData[0] and penData[1] are the first two accepted points in
                            // report order. They are not sorted or matched to earlier frames at
                            // this point.
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 3)
                        {
                            // With three pens, tempX4, tempY4, tempX5 and tempY5 stay 0 from their
                            // declaration until the clamp below.
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 4)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;
                            x4 = penData[3].X;
                            y4 = penData[3].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;
                            tempX4 = x4;
                            tempY4 = y4;


                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);
                            warper.warp(x4, y4, ref tempX4, ref tempY4);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 5)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;
                            x4 = penData[3].X;
                            y4 = penData[3].Y;
                            x5 = penData[4].X;
                            y5 = penData[4].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;
                            tempX4 = x4;
                            tempY4 = y4;
                            tempX5 = x5;
                            tempY5 = y5;


                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);
                            warper.warp(x4, y4, ref tempX4, ref tempY4);
                            warper.warp(x5, y5, ref tempX5, ref tempY5);

                            // After the filter, buffer[2] is between 1 and 5 here, so exactly one
                            // of these five branches runs.
                            newPenCount = buffer[2];
                        }


                        // While a stroke is in progress, a coordinate of 0 or below is raised to
                        // 1. Zero is the "no point" marker in the ePoint lists, and the pen lists
                        // and last points below test X and Y for 0. A contact resting on the top
                        // or left edge would otherwise look like a lifted pen.
                        if (touchDown)
                        {
                            // For example, a warped X of -3 or 0 becomes 1, and a positive value
                            // passes unchanged; values past the right or bottom edge are not
                            // limited here. touchDown is still false on a stroke's first frame,
                            // because it is set after the touch-down reports. The edge tests below
                            // can therefore still see 0 or less on that frame.
                            if (tempX1 <= 0)
                                tempX1 = 1;
                            if (tempY1 <= 0)
                                tempY1 = 1;
                            if (tempX2 <= 0)
                                tempX2 = 1;
                            if (tempY2 <= 0)
                                tempY2 = 1;
                            if (tempX3 <= 0)
                                tempX3 = 1;
                            if (tempY3 <= 0)
                                tempY3 = 1;
                            if (tempX4 <= 0)
                                tempX4 = 1;
                            if (tempY4 <= 0)
                                tempY4 = 1;
                            if (tempX5 <= 0)
                                tempX5 = 1;
                            if (tempY5 <= 0)
                                tempY5 = 1;
                        }

                        // This is the lower limit for the speed values, in the same units as 10 ×
                        // pixel distance.
                        double tempPointGap = 60;
                        // The use flags are cleared for this frame. IDCheckFunction sets them
                        // again for each contact it matches to a pen slot.
                        pen1Use = pen2Use = pen3Use = pen4Use = pen5Use = false;
                        // The ePoint lists hold points only while a stroke is active, so this
                        // block runs from the second frame of a touch onward. On the first frame
                        // newPenCount keeps the count set above.
                        if (ePoint1.Count > 0 || ePoint2.Count > 0 || ePoint3.Count > 0 || ePoint4.Count > 0 || ePoint5.Count > 0)
                        {
                            // newPenCount is counted again below, from the slots IDCheckFunction
                            // marked as used.
                            newPenCount = 0;

                            // The list is built fresh each frame from the warped temps, in report
                            // order and truncated to int, and handed to IDCheckFunction by ref.
                            List<Point> currentDownPoint = new List<Point>();
                            if (buffer[2] == 1)
                            {
                                currentDownPoint.Add(new Point((int)tempX1, (int)tempY1));
                                // The current points are handed over in screen coordinates.
                                // IDCheckFunction is expected to assign each point to one of the
                                // five pen lists and set the matching penNUse flag.
                                IDCheckFunction(ref currentDownPoint);
                            }
                            else if (buffer[2] == 2)
                            {
                                // The (int) casts truncate toward zero, so a warped X of 12.9 is
                                // passed as 12.
                                currentDownPoint.Add(new Point((int)tempX1, (int)tempY1));
                                currentDownPoint.Add(new Point((int)tempX2, (int)tempY2));
                                IDCheckFunction(ref currentDownPoint);
                            }
                            else if (buffer[2] == 3)
                            {
                                currentDownPoint.Add(new Point((int)tempX1, (int)tempY1));
                                currentDownPoint.Add(new Point((int)tempX2, (int)tempY2));
                                currentDownPoint.Add(new Point((int)tempX3, (int)tempY3));
                                IDCheckFunction(ref currentDownPoint);
                            }
                            else if (buffer[2] == 4)
                            {
                                currentDownPoint.Add(new Point((int)tempX1, (int)tempY1));
                                currentDownPoint.Add(new Point((int)tempX2, (int)tempY2));
                                currentDownPoint.Add(new Point((int)tempX3, (int)tempY3));
                                currentDownPoint.Add(new Point((int)tempX4, (int)tempY4));
                                IDCheckFunction(ref currentDownPoint);
                            }
                            else if (buffer[2] == 5)
                            {
                                currentDownPoint.Add(new Point((int)tempX1, (int)tempY1));
                                currentDownPoint.Add(new Point((int)tempX2, (int)tempY2));
                                currentDownPoint.Add(new Point((int)tempX3, (int)tempY3));
                                currentDownPoint.Add(new Point((int)tempX4, (int)tempY4));
                                currentDownPoint.Add(new Point((int)tempX5, (int)tempY5));
                                IDCheckFunction(ref currentDownPoint);
                            }
                            currentDownPoint.Clear();


                            // This pen slot got no point this frame. If it was touching on the
                            // previous frame (ePoint1[0] not 0,0), a release report is sent for it
                            // at its last position.
                            if (!pen1Use)/// did not receives this point.
                            {
                                // Index 0 is the older of the two entries the list keeps after the
                                // trim at the end of each frame. This reads ePoint1[0] without
                                // checking Count. It relies on the list being non-empty, which the
                                // Count test above guarantees only for at least one of the five
                                // lists.
                                if (ePoint1[0].X != 0 && ePoint1[0].Y != 0)
                                {
                                    // Every report this method writes starts with the bytes 1, 0,
                                    // 0, 0.
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    // Byte 4 is the contact state. Release reports use 4 and touch
                                    // reports use 7. Byte 5 is the contact id, 0 to 4 for pens 1
                                    // to 5.
                                    FullReportBuffer[4] = 4;
                                    FullReportBuffer[5] = 0;
                                    // Bytes 6 to 9 scale the position to the 0..32767 logical
                                    // range of the touch device and split it low byte first. With
                                    // screenWidth 1920, an X of 960 becomes about 16384.
                                    FullReportBuffer[6] = (byte)((int)(p1LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                                    // Masking with 0xFF00 and shifting right by 8 gives the high
                                    // byte. For 16384, which is 0x4000, byte 6 is 0x00 and byte 7
                                    // is 0x40.
                                    FullReportBuffer[7] = (byte)(((int)(p1LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    // Y is scaled by screenHeight on its own, independent of the X
                                    // scale.
                                    FullReportBuffer[8] = (byte)((int)(p1LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(p1LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    // Bytes 10 to 13 get the low 16 bits of the last point in
                                    // pixels, taken from BitConverter in machine byte order
                                    // (little-endian on x86/x64).
                                    byte[] xBytes = BitConverter.GetBytes(p1LastPoint.X);
                                    byte[] yBytes = BitConverter.GetBytes(p1LastPoint.Y);

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    // Byte 16 is the number of contacts in this report. A release
                                    // report always carries one.
                                    FullReportBuffer[16] = 1;

                                    // When MouseorPoint is set, points go to the drawing
                                    // application, so no report is written to the touch device.
                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero); //PointMouse
                                }
                                // A 0,0 entry marks the slot as empty for the next frame. The next
                                // frame's ePoint1[0] test then skips a second release.
                                ePoint1.Add(new Point(0, 0));
                            }
                            else
                            {
                                // The slot got a point this frame. Its newest entry becomes the
                                // last point, which a later release report will use.
                                newPenCount++;

                                // p1LastPoint is in screen pixels, the same units as the points
                                // handed to IDCheckFunction. The release code at the end of this
                                // path uses it for contact id 0.
                                p1LastPoint = ePoint1[ePoint1.Count - 1];

                                // Speed is worked out only if the slot was also active on the
                                // previous frame. It is 10 times the pixel distance moved between
                                // the last two entries, with a minimum of 60. For example, a move
                                // of 3,4 gives 10*5 = 50, which is raised to 60. This reads the
                                // entry at Count-2, so the list must hold at least two entries.
                                // The earlier frame's entry plus the one added for this frame give
                                // two.
                                if (ePoint1[0].X != 0 && ePoint1[0].Y != 0)
                                {
                                    // An idle slot keeps its speed from the last frame it was
                                    // active. The value is copied to oldspeed1 at the end of the
                                    // frame either way.
                                    speed1 = 10 * Math.Sqrt(Math.Pow((p1LastPoint.X - ePoint1[ePoint1.Count - 2].X), 2.0) + Math.Pow((p1LastPoint.Y - ePoint1[ePoint1.Count - 2].Y), 2.0));
                                    if (speed1 < tempPointGap)
                                    {
                                        speed1 = tempPointGap;
                                    }
                                }
                                else
                                    speed1 = 60;
                            }

                            // Same handling as pen 1, for pen 2 with contact id 1.
                            if (!pen2Use)/// did not receives this point.
                            {
                                if (ePoint2[0].X != 0 && ePoint2[0].Y != 0)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 4;
                                    FullReportBuffer[5] = 1;
                                    FullReportBuffer[6] = (byte)((int)(p2LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(p2LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(p2LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(p2LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    byte[] xBytes = BitConverter.GetBytes(p2LastPoint.X);
                                    byte[] yBytes = BitConverter.GetBytes(p2LastPoint.Y);

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero); //PointMouse
                                }
                                // The 0,0 entry is added whether or not a release was written, so
                                // each list grows by one entry for every frame of the stroke.
                                ePoint2.Add(new Point(0, 0));
                            }
                            else
                            {
                                // Each slot marked in use adds one, so after the five blocks
                                // newPenCount equals the number of penNUse flags IDCheckFunction
                                // set.
                                newPenCount++;

                                p2LastPoint = ePoint2[ePoint2.Count - 1];


                                if (ePoint2[0].X != 0 && ePoint2[0].Y != 0)
                                {
                                    // For example, a move from (500,300) to (506,308) is 10
                                    // pixels. That gives 100, which is above the floor of 60 and
                                    // is kept.
                                    speed2 = 10 * Math.Sqrt(Math.Pow((p2LastPoint.X - ePoint2[ePoint2.Count - 2].X), 2.0) + Math.Pow((p2LastPoint.Y - ePoint2[ePoint2.Count - 2].Y), 2.0));
                                    if (speed2 < tempPointGap)
                                    {
                                        speed2 = tempPointGap;
                                    }
                                }
                                else
                                    speed2 = 60;
                            }

                            // Same handling as pen 1, for pen 3 with contact id 2.
                            if (!pen3Use)/// did not receives this point.
                            {
                                // A point with only one coordinate equal to 0 also counts as
                                // inactive here, because both must be nonzero. The clamp above
                                // keeps live points at 1 or more while touchDown is set.
                                if (ePoint3[0].X != 0 && ePoint3[0].Y != 0)
                                {
                                    // Bytes 14 and 15 are never set before this point in a call,
                                    // so in release reports they are still 0 from allocation.
                                    // Bytes 10 to 13 are overwritten below.
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 4;
                                    FullReportBuffer[5] = 2;
                                    FullReportBuffer[6] = (byte)((int)(p3LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(p3LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(p3LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(p3LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    byte[] xBytes = BitConverter.GetBytes(p3LastPoint.X);
                                    byte[] yBytes = BitConverter.GetBytes(p3LastPoint.Y);

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero); //PointMouse
                                }
                                ePoint3.Add(new Point(0, 0));
                            }
                            else
                            {
                                newPenCount++;

                                p3LastPoint = ePoint3[ePoint3.Count - 1];

                                if (ePoint3[0].X != 0 && ePoint3[0].Y != 0)
                                {
                                    // For example, a move from (200,200) to (200,201) gives 10 × 1
                                    // = 10, which is raised to 60.
                                    speed3 = 10 * Math.Sqrt(Math.Pow((p3LastPoint.X - ePoint3[ePoint3.Count - 2].X), 2.0) + Math.Pow((p3LastPoint.Y - ePoint3[ePoint3.Count - 2].Y), 2.0));
                                    if (speed3 < tempPointGap)
                                    {
                                        speed3 = tempPointGap;
                                    }
                                }
                                else
                                    speed3 = 60;
                            }

                            // Same handling as pen 1, for pen 4 with contact id 3.
                            if (!pen4Use)/// did not receives this point.
                            {
                                // Releases for idle slots are written here, in slot order 1 to 5.
                                // They go out before any touch report of this frame, since those
                                // are written only by the send helpers further down.
                                if (ePoint4[0].X != 0 && ePoint4[0].Y != 0)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 4;
                                    FullReportBuffer[5] = 3;
                                    FullReportBuffer[6] = (byte)((int)(p4LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(p4LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(p4LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(p4LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    byte[] xBytes = BitConverter.GetBytes(p4LastPoint.X);
                                    byte[] yBytes = BitConverter.GetBytes(p4LastPoint.Y);

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero); //PointMouse
                                }
                                ePoint4.Add(new Point(0, 0));
                            }
                            else
                            {
                                newPenCount++;

                                // Only slots marked in use refresh their last point, so an idle
                                // slot keeps the position its release report was built from.
                                p4LastPoint = ePoint4[ePoint4.Count - 1];

                                if (ePoint4[0].X != 0 && ePoint4[0].Y != 0)
                                {
                                    speed4 = 10 * Math.Sqrt(Math.Pow((p4LastPoint.X - ePoint4[ePoint4.Count - 2].X), 2.0) + Math.Pow((p4LastPoint.Y - ePoint4[ePoint4.Count - 2].Y), 2.0));
                                    if (speed4 < tempPointGap)
                                    {
                                        speed4 = tempPointGap;
                                    }
                                }
                                else
                                    speed4 = 60;
                            }

                            // Same handling as pen 1, for pen 5 with contact id 4.
                            if (!pen5Use)/// did not receives this point.
                            {
                                if (ePoint5[0].X != 0 && ePoint5[0].Y != 0)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 4;
                                    FullReportBuffer[5] = 4;
                                    FullReportBuffer[6] = (byte)((int)(p5LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(p5LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(p5LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(p5LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    byte[] xBytes = BitConverter.GetBytes(p5LastPoint.X);
                                    byte[] yBytes = BitConverter.GetBytes(p5LastPoint.Y);

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero); //PointMouse
                                }
                                // After pen 5, every idle slot has gained a 0,0 entry for this
                                // frame.
                                ePoint5.Add(new Point(0, 0));
                            }
                            else
                            {
                                newPenCount++;

                                p5LastPoint = ePoint5[ePoint5.Count - 1];

                                if (ePoint5[0].X != 0 && ePoint5[0].Y != 0)
                                {
                                    speed5 = 10 * Math.Sqrt(Math.Pow((p5LastPoint.X - ePoint5[ePoint5.Count - 2].X), 2.0) + Math.Pow((p5LastPoint.Y - ePoint5[ePoint5.Count - 2].Y), 2.0));
                                    if (speed5 < tempPointGap)
                                    {
                                        speed5 = tempPointGap;
                                    }
                                }
                                else
                                    speed5 = 60;
                            }

                        }
                    }

                    // The debug line is added and the frame state saved only inside this block. An
                    // edge start returns from inside it, so it leaves the list, the trims and the
                    // old* values untouched.
                    if (s2 != s)
                    {
                        // Calibration input is accepted only when no touch is under cursor
                        // control. A stroke that began before calibration does not feed
                        // calibration points.
                        if (IntoCalibration && cursorControl != true)
                        {
                            // This runs on every report that still has a pen while calibration is
                            // on, not once per touch.
                            takeCalibrationPoint();
                        }
                        else if (!IntoCalibration)
                        {
                            // cursorControl is false only on the first frame of a touch. That
                            // frame decides whether the touch starts on screen or is an edge
                            // swipe.
                            if (cursorControl != true)
                            {
                                // At most one side flag is set per touch, because the branches
                                // below are else-if. The release branch relies on this when it
                                // tests one flag against the others.
                                RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;

                                // A touch that starts at or past an edge of the screen, after
                                // warping, is kept as a swipe. The side is recorded and the method
                                // returns with no touch report and no touchDown, and the message
                                // goes out when the pen lifts. Only pen 1 is tested.
                                if (tempX1 >= screenWidth)
                                {
                                    // While pen 1 stays past an edge, each report comes back to
                                    // these tests, because cursorControl is still false and the
                                    // ePoint lists are empty. If the pen then moves onto the
                                    // screen, the flags are cleared above and a normal touch
                                    // starts.
                                    tempX1 = screenWidth;
                                    // Right is tested first, so a start past both the right and
                                    // bottom edges counts as a right swipe.
                                    RightSideFlag = true;
                                    return;
                                }
                                else if (tempX1 <= 0)
                                {
                                    tempX1 = 0;
                                    // Left is tested before the Y checks, so a start at (0,0)
                                    // counts as a left swipe.
                                    LeftSideFlag = true;
                                    return;
                                }
                                else if (tempY1 >= screenHeight)
                                {
                                    tempY1 = screenHeight;
                                    BottomSideFlag = true;
                                    return;
                                }
                                else if (tempY1 <= 0)
                                {
                                    tempY1 = 0;
                                    TopSideFlag = true;
                                    return;
                                }

                                // Each report carries at most two contacts, in bytes 4 to 9 and 10
                                // to 15, with byte 16 giving how many are valid. Three to five
                                // pens are therefore sent as several reports, paired as ids 0+1,
                                // 2+3, then 4 on its own.
                                if (buffer[2] == 1)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    // State 7 marks a contact that is down. On this first frame
                                    // the contact ids follow penData order, 0 for the first
                                    // accepted point and so on.
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 0;
                                    FullReportBuffer[6] = (byte)((int)(tempX1 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX1 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY1 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY1 * (32768 / screenHeight)) & 0xFF00) >> 8);

                                    // Bytes 10 to 13 repeat the pixel position, low 16 bits, as in
                                    // the release reports.
                                    byte[] xBytes = BitConverter.GetBytes(Convert.ToInt32(tempX1));
                                    // Convert.ToInt32 rounds to the nearest integer, while the
                                    // (int) casts for bytes 6 to 9 truncate after scaling. A
                                    // warped X of 10.7 therefore gives 11 here, while bytes 6 and
                                    // 7 are scaled from 10.7.
                                    byte[] yBytes = BitConverter.GetBytes(Convert.ToInt32(tempY1));

                                    FullReportBuffer[10] = xBytes[0];
                                    FullReportBuffer[11] = xBytes[1];
                                    FullReportBuffer[12] = yBytes[0];
                                    FullReportBuffer[13] = yBytes[1];
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                                }
                                else if (buffer[2] == 2)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 0;
                                    FullReportBuffer[6] = (byte)((int)(tempX1 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX1 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY1 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY1 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    // The second contact in the same report starts at byte 10,
                                    // with state 7 and contact id 1.
                                    FullReportBuffer[10] = 7;
                                    // Contact id 1 is the second accepted point in report order,
                                    // which is also what ePoint2 receives below. The id therefore
                                    // matches pen slot 2 on later frames.
                                    FullReportBuffer[11] = 1;
                                    FullReportBuffer[12] = (byte)((int)(tempX2 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX2 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY2 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY2 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    // A count of 2 tells the device that both contact blocks in
                                    // this report are valid.
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                                }
                                else if (buffer[2] == 3)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 0;
                                    FullReportBuffer[6] = (byte)((int)(tempX1 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX1 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY1 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY1 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[10] = 7;
                                    FullReportBuffer[11] = 1;
                                    FullReportBuffer[12] = (byte)((int)(tempX2 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX2 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY2 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY2 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);

                                    // Bytes 10 to 15 still hold contact 1 from the report above.
                                    // Because byte 16 is 1, the device should read only the first
                                    // contact.
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    // Contact id 2 is the third accepted point, the one ePoint3
                                    // receives below.
                                    FullReportBuffer[5] = 2;
                                    FullReportBuffer[6] = (byte)((int)(tempX3 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX3 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY3 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY3 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                                }
                                else if (buffer[2] == 4)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 0;
                                    FullReportBuffer[6] = (byte)((int)(tempX1 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX1 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY1 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY1 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[10] = 7;
                                    FullReportBuffer[11] = 1;
                                    FullReportBuffer[12] = (byte)((int)(tempX2 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX2 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY2 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY2 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);

                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 2;
                                    FullReportBuffer[6] = (byte)((int)(tempX3 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX3 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY3 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY3 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[10] = 7;
                                    // Contact id 3 is the fourth accepted point, the one ePoint4
                                    // receives, so four pens take exactly two writes.
                                    FullReportBuffer[11] = 3;
                                    FullReportBuffer[12] = (byte)((int)(tempX4 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX4 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY4 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY4 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                                }
                                else if (buffer[2] == 5)
                                {
                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 0;
                                    FullReportBuffer[6] = (byte)((int)(tempX1 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX1 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY1 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY1 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[10] = 7;
                                    FullReportBuffer[11] = 1;
                                    FullReportBuffer[12] = (byte)((int)(tempX2 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX2 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY2 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY2 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);

                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    FullReportBuffer[5] = 2;
                                    FullReportBuffer[6] = (byte)((int)(tempX3 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX3 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY3 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY3 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[10] = 7;
                                    FullReportBuffer[11] = 3;
                                    FullReportBuffer[12] = (byte)((int)(tempX4 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[13] = (byte)(((int)(tempX4 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[14] = (byte)((int)(tempY4 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[15] = (byte)(((int)(tempY4 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 2;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);

                                    FullReportBuffer[0] = 1;
                                    FullReportBuffer[1] = 0;
                                    FullReportBuffer[2] = 0;
                                    FullReportBuffer[3] = 0;
                                    FullReportBuffer[4] = 7;
                                    // The fifth point goes alone as contact id 4, matching
                                    // ePoint5. Bytes 10 to 15 still hold contact id 3 from the
                                    // previous write.
                                    FullReportBuffer[5] = 4;
                                    FullReportBuffer[6] = (byte)((int)(tempX5 * (32768 / screenWidth)) & 0x00FF);
                                    FullReportBuffer[7] = (byte)(((int)(tempX5 * (32768 / screenWidth)) & 0xFF00) >> 8);
                                    FullReportBuffer[8] = (byte)((int)(tempY5 * (32768 / screenHeight)) & 0x00FF);
                                    FullReportBuffer[9] = (byte)(((int)(tempY5 * (32768 / screenHeight)) & 0xFF00) >> 8);
                                    FullReportBuffer[16] = 1;

                                    if (MouseorPoint == false)
                                        Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                                }

                                // These are set only after the first-frame reports. From the next
                                // report on, frames take the "control" branch and IDCheckFunction
                                // tracks the pens.
                                touchDown = true;
                                // While cursorControl is set, calibration points are not taken.
                                // The lift code at the end of this path clears it.
                                cursorControl = true;

                                // In drawing-application mode the same warped points go through
                                // the SendLight* helpers, chosen by the pen count.
                                if (MouseorPoint)
                                {
                                    if (buffer[2] == 1)
                                    {
                                        // The SendLight* helpers get screen pixels from (int)
                                        // truncation of the warped values.
                                        Point Pointx = new Point((int)tempX1, (int)tempY1);
                                        SendLightPoint(Pointx);
                                    }
                                    else if (buffer[2] == 2)
                                    {
                                        Point[] Pointx = new Point[2];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        SendDualLightPoint(Pointx[0], Pointx[1]);
                                    }
                                    else if (buffer[2] == 3)
                                    {
                                        Point[] Pointx = new Point[3];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        SendLightThreePoint(Pointx[0], Pointx[1], Pointx[2]);
                                    }
                                    else if (buffer[2] == 4)
                                    {
                                        Point[] Pointx = new Point[4];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        SendLightFourPoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3]);
                                    }
                                    else if (buffer[2] == 5)
                                    {
                                        Point[] Pointx = new Point[5];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        Pointx[4].X = (int)tempX5;
                                        Pointx[4].Y = (int)tempY5;
                                        SendLightFivePoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3], Pointx[4]);
                                    }
                                }

                                // Each of the five lists gets one entry per frame: the point for
                                // pens that are present and 0,0 for the rest. The lists stay in
                                // step, and their first entries record which slots began the
                                // touch.
                                if (buffer[2] == 1)
                                {
                                    // Convert.ToInt32 rounds, while the points passed to the
                                    // SendLight* helpers above were truncated. The stored start
                                    // point can therefore be one pixel away from what was sent
                                    // there.
                                    ePoint1.Add(new Point(Convert.ToInt32(tempX1), Convert.ToInt32(tempY1)));
                                    ePoint2.Add(new Point(0, 0));
                                    ePoint3.Add(new Point(0, 0));
                                    ePoint4.Add(new Point(0, 0));
                                    ePoint5.Add(new Point(0, 0));
                                    // p1LastPoint is set now so that a lift on the very next
                                    // report releases contact 0 at this start position.
                                    p1LastPoint = ePoint1[ePoint1.Count - 1];
                                    // pen1Use set here becomes oldPen1Use at the end of the frame,
                                    // which is the flag the release code checks.
                                    pen1Use = true;
                                }
                                else if (buffer[2] == 2)
                                {
                                    ePoint1.Add(new Point(Convert.ToInt32(tempX1), Convert.ToInt32(tempY1)));
                                    ePoint2.Add(new Point(Convert.ToInt32(tempX2), Convert.ToInt32(tempY2)));
                                    // Slots 3 to 5 get 0,0, so on the next frame their index-0
                                    // entry reads as inactive. If they are still unused then, no
                                    // release is sent for them.
                                    ePoint3.Add(new Point(0, 0));
                                    ePoint4.Add(new Point(0, 0));
                                    ePoint5.Add(new Point(0, 0));
                                    p1LastPoint = ePoint1[ePoint1.Count - 1];
                                    p2LastPoint = ePoint2[ePoint2.Count - 1];
                                    pen1Use = true;
                                    pen2Use = true;
                                }
                                else if (buffer[2] == 3)
                                {
                                    ePoint1.Add(new Point(Convert.ToInt32(tempX1), Convert.ToInt32(tempY1)));
                                    ePoint2.Add(new Point(Convert.ToInt32(tempX2), Convert.ToInt32(tempY2)));
                                    ePoint3.Add(new Point(Convert.ToInt32(tempX3), Convert.ToInt32(tempY3)));
                                    ePoint4.Add(new Point(0, 0));
                                    ePoint5.Add(new Point(0, 0));
                                    p1LastPoint = ePoint1[ePoint1.Count - 1];
                                    p2LastPoint = ePoint2[ePoint2.Count - 1];
                                    p3LastPoint = ePoint3[ePoint3.Count - 1];
                                    pen1Use = true;
                                    pen2Use = true;
                                    pen3Use = true;
                                }
                                else if (buffer[2] == 4)
                                {
                                    ePoint1.Add(new Point(Convert.ToInt32(tempX1), Convert.ToInt32(tempY1)));
                                    ePoint2.Add(new Point(Convert.ToInt32(tempX2), Convert.ToInt32(tempY2)));
                                    ePoint3.Add(new Point(Convert.ToInt32(tempX3), Convert.ToInt32(tempY3)));
                                    ePoint4.Add(new Point(Convert.ToInt32(tempX4), Convert.ToInt32(tempY4)));
                                    // With four pens only slot 5 starts empty, and each of the
                                    // five lists still gains exactly one entry.
                                    ePoint5.Add(new Point(0, 0));
                                    p1LastPoint = ePoint1[ePoint1.Count - 1];
                                    p2LastPoint = ePoint2[ePoint2.Count - 1];
                                    p3LastPoint = ePoint3[ePoint3.Count - 1];
                                    p4LastPoint = ePoint4[ePoint4.Count - 1];
                                    pen1Use = true;
                                    pen2Use = true;
                                    pen3Use = true;
                                    pen4Use = true;
                                }
                                else if (buffer[2] == 5)
                                {
                                    ePoint1.Add(new Point(Convert.ToInt32(tempX1), Convert.ToInt32(tempY1)));
                                    ePoint2.Add(new Point(Convert.ToInt32(tempX2), Convert.ToInt32(tempY2)));
                                    ePoint3.Add(new Point(Convert.ToInt32(tempX3), Convert.ToInt32(tempY3)));
                                    ePoint4.Add(new Point(Convert.ToInt32(tempX4), Convert.ToInt32(tempY4)));
                                    ePoint5.Add(new Point(Convert.ToInt32(tempX5), Convert.ToInt32(tempY5)));
                                    p1LastPoint = ePoint1[ePoint1.Count - 1];
                                    p2LastPoint = ePoint2[ePoint2.Count - 1];
                                    p3LastPoint = ePoint3[ePoint3.Count - 1];
                                    p4LastPoint = ePoint4[ePoint4.Count - 1];
                                    p5LastPoint = ePoint5[ePoint5.Count - 1];
                                    pen1Use = true;
                                    pen2Use = true;
                                    pen3Use = true;
                                    pen4Use = true;
                                    pen5Use = true;
                                }
                            }
                            else //control
                            {
                                // newPenCount comes from the use flags, so the lowest-numbered
                                // active slots are sent first. Reports pair two slots where
                                // possible and send any leftover slot on its own.
                                if (newPenCount == 1)
                                {
                                    // Only the first used slot in the order 1 to 5 is sent. The
                                    // last argument is the 1-based slot number that goes with the
                                    // list passed.
                                    if (pen1Use)
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint1, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1);
                                    else if (pen2Use)
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2);
                                    else if (pen3Use)
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3);
                                    else if (pen4Use)
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4);
                                    else if (pen5Use)
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                }

                                // With exactly two flags set, exactly one pair below matches, and
                                // the pairs that include pen 1 are tried first.
                                if (newPenCount == 2)
                                {
                                    // For example, with slots 2 and 5 in use, every pair with pen
                                    // 1 fails and only the 2+5 test matches.
                                    if (pen1Use && pen2Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                    else if (pen1Use && pen3Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 3);
                                    else if (pen1Use && pen4Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 4);
                                    else if (pen1Use && pen5Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 5);
                                    else if (pen2Use && pen3Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 3);
                                    else if (pen2Use && pen4Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 4);
                                    else if (pen2Use && pen5Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 5);
                                    else if (pen3Use && pen4Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 4);
                                    else if (pen3Use && pen5Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 5);
                                    else if (pen4Use && pen5Use)
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint4, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4, 5);
                                }

                                // These tests are separate ifs, not else-ifs. With exactly three
                                // flags set, only one combination can match.
                                if (newPenCount == 3)
                                {
                                    // For example, with slots 1, 3 and 4 in use, only the fourth
                                    // test matches: 1 and 3 go in one report, then 4 alone.
                                    if (pen1Use && pen2Use && pen3Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3);
                                    }
                                    if (pen1Use && pen2Use && pen4Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4);
                                    }
                                    if (pen1Use && pen2Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                    if (pen1Use && pen3Use && pen4Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 3);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4);
                                    }
                                    if (pen1Use && pen3Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 3);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                    if (pen1Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 4);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                    if (pen2Use && pen3Use && pen4Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 3);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4);
                                    }
                                    if (pen2Use && pen3Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 3);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                    if (pen2Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 4);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                    if (pen3Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 4);
                                        sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                    }
                                }

                                // Four used slots leave one idle, and each test pairs the four
                                // remaining slots in ascending order.
                                if (newPenCount == 4)
                                {
                                    if (pen1Use && pen2Use && pen3Use && pen4Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 4);
                                    }
                                    if (pen1Use && pen2Use && pen3Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 5);
                                    }
                                    // For example, slots 1, 2, 4 and 5 match only this test and
                                    // are sent as 1+2, then 4+5.
                                    if (pen1Use && pen2Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint4, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4, 5);
                                    }
                                    if (pen1Use && pen3Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 3);
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint4, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4, 5);
                                    }
                                    if (pen2Use && pen3Use && pen4Use && pen5Use)
                                    {
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint2, ref ePoint3, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 2, 3);
                                        sendTwoPointsInput(ref FullReportBuffer, ref ePoint4, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 4, 5);
                                    }
                                }

                                // All five slots are needed for this case. They go as two paired
                                // reports plus one single report.
                                if (newPenCount == 5 && pen1Use && pen2Use && pen3Use && pen4Use && pen5Use)
                                {
                                    // The slots go out in slot order: 1+2, then 3+4, then 5 alone.
                                    sendTwoPointsInput(ref FullReportBuffer, ref ePoint1, ref ePoint2, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 1, 2);
                                    sendTwoPointsInput(ref FullReportBuffer, ref ePoint3, ref ePoint4, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 3, 4);
                                    sendOnePointInput(ref FullReportBuffer, ref ePoint5, ref OpenHIDHandle, ref OpenCapabilities, ref byteswritten, 5);
                                }

                                // The drawing application gets the warped points in their order in
                                // this report, not in pen-slot order.
                                if (MouseorPoint)
                                {
                                    // The helper is chosen by buffer[2], this report's filtered
                                    // count, not by newPenCount, which counts the slots marked in
                                    // use.
                                    if (buffer[2] == 1)
                                    {
                                        Point Pointx = new Point((int)tempX1, (int)tempY1);
                                        SendLightPoint(Pointx);
                                    }
                                    else if (buffer[2] == 2)
                                    {
                                        Point[] Pointx = new Point[2];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        SendDualLightPoint(Pointx[0], Pointx[1]);
                                    }
                                    else if (buffer[2] == 3)
                                    {
                                        Point[] Pointx = new Point[3];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        SendLightThreePoint(Pointx[0], Pointx[1], Pointx[2]);
                                    }
                                    else if (buffer[2] == 4)
                                    {
                                        Point[] Pointx = new Point[4];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        SendLightFourPoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3]);
                                    }
                                    else if (buffer[2] == 5)
                                    {
                                        Point[] Pointx = new Point[5];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        Pointx[4].X = (int)tempX5;
                                        Pointx[4].Y = (int)tempY5;
                                        SendLightFivePoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3], Pointx[4]);
                                    }
                                }
                            }
                        }

                        // The debug list holds at most 200 lines. When it is full it is cleared,
                        // and the new line is numbered from 0 again. Newest lines are inserted at
                        // the top.
                        s2 = s;
                        if (listBox2.Items.Count >= 200)
                        {
                            listBox2.Items.Clear();
                            // {0:0000} pads to four digits, so a count of 37 gives the prefix
                            // 0037.
                            s = string.Format("{0:0000}    ", listBox2.Items.Count) + s;
                            listBox2.Items.Insert(0, s);
                        }
                        else
                        {
                            s = string.Format("{0:0000}    ", listBox2.Items.Count) + s;
                            listBox2.Items.Insert(0, s);
                        }

                        // These old* values keep this frame's state. The release branch reads the
                        // oldPenNUse flags to know which contacts to lift.
                        oldPenCount = newPenCount;
                        // Idle slots keep the speed from their last active frame, and that value
                        // is copied here too.
                        oldspeed1 = speed1;
                        oldspeed2 = speed2;
                        oldspeed3 = speed3;
                        oldspeed4 = speed4;
                        oldspeed5 = speed5;

                        // Each list is cut back to its two newest entries. Index 0 then holds the
                        // previous frame and the last index holds this frame. The speed formula
                        // and the "was active" tests depend on this.
                        if (ePoint1.Count > 1)
                            ePoint1.RemoveAt(0);
                        if (ePoint2.Count > 1)
                            ePoint2.RemoveAt(0);
                        if (ePoint3.Count > 1)
                            ePoint3.RemoveAt(0);
                        if (ePoint4.Count > 1)
                            ePoint4.RemoveAt(0);
                        if (ePoint5.Count > 1)
                            ePoint5.RemoveAt(0);

                        oldPen1Use = pen1Use;
                        oldPen2Use = pen2Use;
                        oldPen3Use = pen3Use;
                        oldPen4Use = pen4Use;
                        oldPen5Use = pen5Use;
                    }
                }
                else
                {
                    // No valid pen is left, so the touch has ended.
                    touchDown = false;
                    // The swipe messages go to both companion windows, found by title. A window
                    // that is not running gives a null handle.
                    IntPtr lightPenHandle = Win32Api.FindWindow(null, "LightPenIII");
                    // Both companion windows are looked up by exact title on every lift. A right
                    // swipe messages the Lite window first; the other sides message LightPenIII
                    // first.
                    IntPtr lightPenLiteHandle = Win32Api.FindWindow(null, "LightPen3_Lite");

                    // An edge swipe ends here with no touch-release reports, because no touch-down
                    // was sent for it.
                    if (RightSideFlag && !TopSideFlag && !BottomSideFlag)
                    {
                        Win32Api.SendMessage(lightPenLiteHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                        RightSideFlag = false;
                        // Returning here skips the releases and the reset below. For a swipe
                        // nothing is left to reset, because its first frame returned before any
                        // ePoint entry or use flag was set.
                        return;
                    }

                    if (LeftSideFlag && !TopSideFlag && !BottomSideFlag)
                    {
                        Win32Api.SendMessage(lightPenHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                        LeftSideFlag = false;
                        return;
                    }

                    if (TopSideFlag && !RightSideFlag && !LeftSideFlag)
                    {
                        Win32Api.SendMessage(lightPenHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                        TopSideFlag = false;
                        return;
                    }

                    if (BottomSideFlag && !RightSideFlag && !LeftSideFlag)
                    {
                        Win32Api.SendMessage(lightPenHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                        Win32Api.SendMessage(lightPenLiteHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                        BottomSideFlag = false;
                        return;
                    }

                    RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;

                    // A release report (state 4) is sent at the last known position for each slot
                    // active on the previous frame. Bytes 10 to 13 are not set here and stay 0
                    // from allocation.
                    if (oldPen1Use == true)
                    {
                        FullReportBuffer[0] = 1;
                        FullReportBuffer[1] = 0;
                        FullReportBuffer[2] = 0;
                        FullReportBuffer[3] = 0;
                        FullReportBuffer[4] = 4;
                        FullReportBuffer[5] = 0;
                        // p1LastPoint comes from the last frame slot 1 was in use, so the contact
                        // lifts where it was last reported.
                        FullReportBuffer[6] = (byte)((int)(p1LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                        FullReportBuffer[7] = (byte)(((int)(p1LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                        FullReportBuffer[8] = (byte)((int)(p1LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                        FullReportBuffer[9] = (byte)(((int)(p1LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);
                        FullReportBuffer[16] = 1;

                        if (MouseorPoint == false)
                            Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                    }

                    // Each slot's release is a separate one-contact write, sent in slot order.
                    if (oldPen2Use == true)
                    {
                        FullReportBuffer[0] = 1;
                        FullReportBuffer[1] = 0;
                        FullReportBuffer[2] = 0;
                        FullReportBuffer[3] = 0;
                        FullReportBuffer[4] = 4;
                        FullReportBuffer[5] = 1;
                        FullReportBuffer[6] = (byte)((int)(p2LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                        FullReportBuffer[7] = (byte)(((int)(p2LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                        FullReportBuffer[8] = (byte)((int)(p2LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                        FullReportBuffer[9] = (byte)(((int)(p2LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);
                        FullReportBuffer[16] = 1;

                        if (MouseorPoint == false)
                            Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                    }

                    if (oldPen3Use == true)
                    {
                        FullReportBuffer[0] = 1;
                        FullReportBuffer[1] = 0;
                        FullReportBuffer[2] = 0;
                        FullReportBuffer[3] = 0;
                        FullReportBuffer[4] = 4;
                        FullReportBuffer[5] = 2;
                        FullReportBuffer[6] = (byte)((int)(p3LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                        FullReportBuffer[7] = (byte)(((int)(p3LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                        FullReportBuffer[8] = (byte)((int)(p3LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                        FullReportBuffer[9] = (byte)(((int)(p3LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);
                        FullReportBuffer[16] = 1;

                        if (MouseorPoint == false)
                            Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                    }

                    if (oldPen4Use == true)
                    {
                        FullReportBuffer[0] = 1;
                        FullReportBuffer[1] = 0;
                        FullReportBuffer[2] = 0;
                        FullReportBuffer[3] = 0;
                        FullReportBuffer[4] = 4;
                        FullReportBuffer[5] = 3;
                        FullReportBuffer[6] = (byte)((int)(p4LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                        FullReportBuffer[7] = (byte)(((int)(p4LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                        FullReportBuffer[8] = (byte)((int)(p4LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                        FullReportBuffer[9] = (byte)(((int)(p4LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);
                        FullReportBuffer[16] = 1;

                        if (MouseorPoint == false)
                            Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                    }
                    if (oldPen5Use == true)
                    {
                        FullReportBuffer[0] = 1;
                        FullReportBuffer[1] = 0;
                        FullReportBuffer[2] = 0;
                        FullReportBuffer[3] = 0;
                        FullReportBuffer[4] = 4;
                        FullReportBuffer[5] = 4;
                        FullReportBuffer[6] = (byte)((int)(p5LastPoint.X * (32768 / screenWidth)) & 0x00FF);
                        FullReportBuffer[7] = (byte)(((int)(p5LastPoint.X * (32768 / screenWidth)) & 0xFF00) >> 8);
                        FullReportBuffer[8] = (byte)((int)(p5LastPoint.Y * (32768 / screenHeight)) & 0x00FF);
                        FullReportBuffer[9] = (byte)(((int)(p5LastPoint.Y * (32768 / screenHeight)) & 0xFF00) >> 8);
                        FullReportBuffer[16] = 1;

                        if (MouseorPoint == false)
                            Win32Api.WriteFile(OpenHIDHandle, FullReportBuffer, OpenCapabilities.OutputReportByteLength, out byteswritten, IntPtr.Zero);
                    }

                    // In drawing-application mode the pen-up is signalled to the whiteboard window
                    // instead.
                    if (MouseorPoint) //AP
                    {
                        // The whiteboard window is looked up by title on every lift and gets WM_AP
                        // with both parameters zero.
                        IntPtr whiteBoardHandle = FindWindow(null, "Dual Pen White Board");
                        SendMessage(whiteBoardHandle, WM_AP, IntPtr.Zero, IntPtr.Zero);
                    }

                    // With cursorControl cleared, the next touch goes through the first-frame
                    // branch, and calibration can take points again.
                    cursorControl = false;

                    // All tracking is reset, so the next touch starts again from the first-frame
                    // branch with empty lists.
                    pen1Use = pen2Use = pen3Use = pen4Use = pen5Use = false;
                    // With the old flags cleared, a second empty report sends no further releases.
                    // It only repeats the reset and, in drawing mode, the WM_AP message.
                    oldPen1Use = oldPen2Use = oldPen3Use = oldPen4Use = oldPen5Use = false;
                    // Empty lists make the Count test false for the next touch. Its first frame
                    // therefore keeps the filtered count as newPenCount and takes the first-frame
                    // path.
                    ePoint1.Clear();
                    ePoint2.Clear();
                    ePoint3.Clear();
                    ePoint4.Clear();
                    ePoint5.Clear();
                }


            }
            /////////-----------無觸控
            else if (buffer[0] == 1 && !TouchDeviceFlag)
            {
                Icon oldIcon = notifyIcon1.Icon;
                notifyIcon1.Icon = new Icon(this.GetType(), "Connect.ico");
                oldIcon.Dispose();

                // Any positive byte 2, including 253 and 255, goes through the filter below. If
                // the filtered count falls to 0, the lift branch at the end of this path also runs
                // in the same call.
                if (buffer[2] > 0)
                {
                    if (!IntoCalibration)
                    {
                        pen[0].X = buffer[3] + buffer[4] * 256;
                        pen[0].Y = buffer[5] + buffer[6] * 256;

                        pen[1].X = buffer[9] + buffer[10] * 256;
                        pen[1].Y = buffer[11] + buffer[12] * 256;

                        pen[2].X = buffer[15] + buffer[16] * 256;
                        pen[2].Y = buffer[17] + buffer[18] * 256;

                        pen[3].X = buffer[21] + buffer[22] * 256;
                        pen[3].Y = buffer[23] + buffer[24] * 256;

                        pen[4].X = buffer[27] + buffer[28] * 256;
                        pen[4].Y = buffer[29] + buffer[30] * 256;

                        // Unlike the touch path, this has no distance filter, and the cap is fixed
                        // at five points.
                        for (int i = 0; i < buffer[2] && i < pen.Length; i++)
                        {
                            if (checkPointInArea(pen[i].X, pen[i].Y))
                            {
                                penData[validPenCount].X = pen[i].X;
                                penData[validPenCount].Y = pen[i].Y;
                                pen[i].X = pen[i].Y = 0;
                                // Coincident accepted points both count here. The only merge in
                                // this path is the 3-pixel test on pens 1 and 2 further down.
                                validPenCount++;
                            }

                            if (validPenCount >= 5)
                            {
                                break;
                            }
                        }

                        // buffer is the caller's array, so the caller sees the rewritten byte 2
                        // after this method returns.
                        buffer[2] = validPenCount;

                        // If every reported point falls outside the area, a held left button is
                        // released. Flag 0x0004 is MOUSEEVENTF_LEFTUP. Without the MOVE flag, dx
                        // and dy are ignored, so the cursor stays where it is.
                        if (validPenCount == 0)
                        {
                            INPUT[] Inputs = new INPUT[1];
                            Inputs[0].type = 0;
                            // MouselastPoint holds pen 1's position from the press sent on the
                            // first frame; later moves do not update it.
                            Inputs[0].mi.dx = (int)MouselastPoint.X;
                            Inputs[0].mi.dy = (int)MouselastPoint.Y;
                            Inputs[0].mi.mouseData = 0;
                            Inputs[0].mi.dwFlags = 0x0004;
                            Inputs[0].mi.time = 0;
                            Inputs[0].mi.dwExtraInfo = IntPtr.Zero;
                            // The release needs cursorControl, so an edge start, which sets
                            // buttonDown but not cursorControl, is left to the lift branch at the
                            // end. That branch then sends the swipe message.
                            if (MouseorPoint == false && buttonDown == true && cursorControl == true)
                            {
                                Win32Api.SendInput(1, Inputs, Marshal.SizeOf(Inputs[0]));
                                // buffer[2] is now 0, so the lift branch at the end of this path
                                // runs in this same call and finds buttonDown already false.
                                cursorControl = false;
                                buttonDown = false;
                                RKeyFlag = false;
                            }
                        }
                    }
                    // Outside calibration this is the filtered count; in calibration it is the
                    // count the device sent.
                    s += "Count:" + buffer[2];
                }
                // This second test sees the filtered count, so a report whose points all fell
                // outside the area goes to the else-if at the end.
                if (buffer[2] > 0)
                {
                    // This uses the raw slot 0 position, not warped, the same as on the touch
                    // path.
                    if (IntoCalibration)
                    {
                        x = buffer[3] + buffer[4] * 256;
                        y = buffer[5] + buffer[6] * 256;
                    }
                    else
                    {
                        // These branches mirror the touch path: the raw positions go into the
                        // x..y5 fields and the warped ones into the temps.
                        if (buffer[2] == 1)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            tempX1 = x;
                            tempY1 = y;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 2)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 3)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 4)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;
                            x4 = penData[3].X;
                            y4 = penData[3].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;
                            tempX4 = x4;
                            tempY4 = y4;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);
                            warper.warp(x4, y4, ref tempX4, ref tempY4);

                            newPenCount = buffer[2];
                        }
                        else if (buffer[2] == 5)
                        {
                            x = penData[0].X;
                            y = penData[0].Y;
                            x2 = penData[1].X;
                            y2 = penData[1].Y;
                            x3 = penData[2].X;
                            y3 = penData[2].Y;
                            x4 = penData[3].X;
                            y4 = penData[3].Y;
                            x5 = penData[4].X;
                            y5 = penData[4].Y;

                            tempX1 = x;
                            tempY1 = y;
                            tempX2 = x2;
                            tempY2 = y2;
                            tempX3 = x3;
                            tempY3 = y3;
                            tempX4 = x4;
                            tempY4 = y4;
                            tempX5 = x5;
                            tempY5 = y5;

                            warper.warp(x, y, ref tempX1, ref tempY1);
                            warper.warp(x2, y2, ref tempX2, ref tempY2);
                            warper.warp(x3, y3, ref tempX3, ref tempY3);
                            warper.warp(x4, y4, ref tempX4, ref tempY4);
                            warper.warp(x5, y5, ref tempX5, ref tempY5);

                            newPenCount = buffer[2];
                        }

                        // The debug line holds byte 1, the filtered count, and the warped
                        // positions of pens 1 and 2.
                        s += buffer[1].ToString() + "                 ";
                        s += buffer[2].ToString() + "                 ";
                        s += ((int)tempX1).ToString() + "         ";
                        s += ((int)tempY1).ToString() + "   ";
                        // Pen 2's position is logged only when at least two pens passed the
                        // filter.
                        if (buffer[2] >= 2)
                        {
                            s += ((int)tempX2).ToString() + "         ";
                            s += ((int)tempY2).ToString() + "   ";
                            // Two points less than 3 pixels apart in both axes are treated as one
                            // pen in mouse mode. For example, (100,100) and (102,101) become a
                            // count of 1.
                            if (MouseorPoint == false && Math.Abs(tempX2 - tempX1) < 3 && Math.Abs(tempY2 - tempY1) < 3)
                            {
                                buffer[2] = 1;
                                s += "filter";
                            }
                        }
                    }

                    // As in the touch path, s2 starts empty, so this block runs whenever a pen
                    // remains. An edge start returns from inside it before the debug line is
                    // added.
                    if (s2 != s)
                    {
                        if (IntoCalibration && cursorControl != true)
                        {
                            takeCalibrationPoint();
                        }
                        else if (!IntoCalibration)
                        {

                            //PointX->ScreenPointX
                            wPx = tempX1;
                            // wPx and wPy take pen 1's warped position before the edge tests can
                            // clamp tempX1 or tempY1.
                            wPy = tempY1;
                            
                            // This runs only on the first frame of a press. An edge start sets a
                            // side flag and buttonDown, which lets the lift path send the swipe
                            // message, and skips the mouse press.
                            if (cursorControl != true)
                            {
                                // While pen 1 stays past an edge, each report repeats these tests
                                // because cursorControl is still false. If the pen then moves onto
                                // the screen, these flags are cleared and a normal press starts,
                                // with buttonDown already true.
                                RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;

                                // With screenWidth 1920, a warped X of 1925 counts as a right
                                // swipe, while 1919 falls through to the Y tests.
                                if (tempX1 >= screenWidth)
                                {
                                    tempX1 = screenWidth;
                                    RightSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (tempX1 <= 0)
                                {
                                    tempX1 = 0;
                                    LeftSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (tempY1 >= screenHeight)
                                {
                                    tempY1 = screenHeight;
                                    BottomSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }
                                else if (tempY1 <= 0)
                                {
                                    tempY1 = 0;
                                    TopSideFlag = true;
                                    buttonDown = true;
                                    return;
                                }

                                // This moves the cursor to pen 1 and then presses the left button.
                                // Flag 0x8001 is MOUSEEVENTF_MOVE | MOUSEEVENTF_ABSOLUTE, and
                                // 0x0002 is MOUSEEVENTF_LEFTDOWN. Absolute coordinates run from 0
                                // to 65535 across the primary screen, so X 960 of 1920 gives
                                // 32767.
                                INPUT[] Inputs = new INPUT[2];
                                Inputs[0].type = 0;
                                Inputs[0].mi.mouseData = 0;
                                Inputs[0].mi.dx = (int)(tempX1 * 65535 / screenWidth);
                                // With screenHeight 1080, a Y of 540 gives 540 × 65535 / 1080 =
                                // 32767.5, which the cast truncates to 32767.
                                Inputs[0].mi.dy = (int)(tempY1 * 65535 / screenHeight);
                                Inputs[0].mi.dwFlags = 0x8001;
                                Inputs[0].mi.time = 0;
                                Inputs[0].mi.dwExtraInfo = IntPtr.Zero;
                                Inputs[1].type = 0;
                                // The button-down event has no MOVE flag, so the press happens
                                // where the first event placed the cursor.
                                Inputs[1].mi.dx = 0;
                                Inputs[1].mi.dy = 0;
                                Inputs[1].mi.mouseData = 0;
                                Inputs[1].mi.dwFlags = 0x0002;
                                Inputs[1].mi.time = 0;
                                Inputs[1].mi.dwExtraInfo = IntPtr.Zero;
                                if (MouseorPoint == false)
                                {
                                    // Both events go in one SendInput call, so the move and the
                                    // press are inserted one after the other with no other input
                                    // between them.
                                    Win32Api.SendInput(2, Inputs, Marshal.SizeOf(Inputs[0]));

                                    // The position is stored for the left-button release sent when
                                    // every point leaves the area.
                                    MouselastPoint.X = tempX1;
                                    MouselastPoint.Y = tempY1;
                                }

                                // These are set in drawing-application mode too, so later frames
                                // take the move branch there as well.
                                cursorControl = true;
                                buttonDown = true;

                                if (MouseorPoint)
                                {
                                    if (buffer[2] == 1)
                                    {
                                        Point Pointx = new Point((int)tempX1, (int)tempY1);
                                        SendLightPoint(Pointx);
                                    }
                                    else if (buffer[2] == 2)
                                    {
                                        Point[] Pointx = new Point[2];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        SendDualLightPoint(Pointx[0], Pointx[1]);
                                    }
                                    else if (buffer[2] == 3)
                                    {
                                        Point[] Pointx = new Point[3];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        SendLightThreePoint(Pointx[0], Pointx[1], Pointx[2]);
                                    }
                                    else if (buffer[2] == 4)
                                    {
                                        Point[] Pointx = new Point[4];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        SendLightFourPoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3]);
                                    }
                                    else if (buffer[2] == 5)
                                    {
                                        Point[] Pointx = new Point[5];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        Pointx[4].X = (int)tempX5;
                                        Pointx[4].Y = (int)tempY5;
                                        SendLightFivePoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3], Pointx[4]);
                                    }

                                }
                            }
                            else //control
                            {
                                // On later frames the cursor only moves, with the button still
                                // held.
                                isMousemove = true;

                                INPUT[] Inputs = new INPUT[1];
                                Inputs[0].type = 0;
                                Inputs[0].mi.mouseData = 0;
                                Inputs[0].mi.dx = (int)(tempX1 * 65535 / screenWidth);
                                Inputs[0].mi.dy = (int)(tempY1 * 65535 / screenHeight);
                                // If the pen stays within 5 pixels of the point where it last
                                // stopped, the XP_RKey timer keeps running. Moving farther stops
                                // the timer and makes the current position the new reference
                                // point.
                                if (Math.Abs(RKeyPoint.X - tempX1) <= 5 && Math.Abs(RKeyPoint.Y - tempY1) <= 5)
                                {
                                    // XP_RKey_timer has an Interval of 1000 ms, set with the
                                    // form's controls, and its tick goes to XP_RKey_timer_Tick.
                                    XP_RKey_timer.Enabled = true;
                                    XP_RKey_timer.Start();
                                }
                                else
                                {
                                    XP_RKey_timer.Enabled = false;
                                    XP_RKey_timer.Stop();
                                    // The reference point moves only when the pen leaves the
                                    // 5-pixel box. From (100,100), a move to (104,103) keeps the
                                    // timer running, while a move to (106,100) stops it and makes
                                    // (106,100) the new reference.
                                    RKeyPoint.X = tempX1;
                                    RKeyPoint.Y = tempY1;
                                }
                                Inputs[0].mi.dwFlags = 0x8001;
                                Inputs[0].mi.time = 0;
                                Inputs[0].mi.dwExtraInfo = IntPtr.Zero;
                                if (MouseorPoint == false)
                                {
                                    // In drawing-application mode no mouse event is sent, but the
                                    // timer logic above still runs.
                                    Win32Api.SendInput(1, Inputs, Marshal.SizeOf(Inputs[0]));
                                }
                                // buttonDown stays true on every move, so the lift branch sends
                                // the LEFTUP.
                                buttonDown = true;

                                if (MouseorPoint)
                                {
                                    if (buffer[2] == 1)
                                    {
                                        Point Pointx = new Point((int)tempX1, (int)tempY1);
                                        SendLightPoint(Pointx);
                                    }
                                    else if (buffer[2] == 2)
                                    {
                                        Point[] Pointx = new Point[2];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        SendDualLightPoint(Pointx[0], Pointx[1]);
                                    }
                                    else if (buffer[2] == 3)
                                    {
                                        Point[] Pointx = new Point[3];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        SendLightThreePoint(Pointx[0], Pointx[1], Pointx[2]);
                                    }
                                    else if (buffer[2] == 4)
                                    {
                                        Point[] Pointx = new Point[4];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        SendLightFourPoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3]);
                                    }
                                    else if (buffer[2] == 5)
                                    {
                                        Point[] Pointx = new Point[5];
                                        Pointx[0].X = (int)tempX1;
                                        Pointx[0].Y = (int)tempY1;
                                        Pointx[1].X = (int)tempX2;
                                        Pointx[1].Y = (int)tempY2;
                                        Pointx[2].X = (int)tempX3;
                                        Pointx[2].Y = (int)tempY3;
                                        Pointx[3].X = (int)tempX4;
                                        Pointx[3].Y = (int)tempY4;
                                        Pointx[4].X = (int)tempX5;
                                        Pointx[4].Y = (int)tempY5;
                                        SendLightFivePoint(Pointx[0], Pointx[1], Pointx[2], Pointx[3], Pointx[4]);
                                    }

                                }
                            }
                        }

                        s2 = s;
                        if (listBox2.Items.Count >= 200)
                        {
                            listBox2.Items.Clear();
                            s = string.Format("{0:0000}    ", listBox2.Items.Count) + s;
                            listBox2.Items.Insert(0, s);
                        }
                        else
                        {
                            s = string.Format("{0:0000}    ", listBox2.Items.Count) + s;
                            listBox2.Items.Insert(0, s);
                        }
                    }
                }
                else if (buffer[2] == 0 || buffer[2] == 255 || buffer[2] == 253)
                {
                    // This runs only if a press or edge start was recorded. Without it, a lift in
                    // mouse mode only notifies the whiteboard window.
                    if (buttonDown == true)
                    {
                        // isMousemove was set by the move branch and is cleared as soon as a held
                        // press ends.
                        isMousemove = false;

                        // Both windows are looked up by exact title at each lift. In this path
                        // every side message goes to LightPenIII first, then to the Lite window.
                        IntPtr lightPenHandle = FindWindow(null, "LightPenIII");
                        IntPtr lightPenLiteHandle = FindWindow(null, "LightPen3_Lite");

                        // A swipe started at the edge is reported when the pen lifts, and no
                        // button-up is sent, because no button-down was sent.
                        if (RightSideFlag && !TopSideFlag && !BottomSideFlag)
                        {
                            SendMessage(lightPenHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_RIGHTSIDE, IntPtr.Zero, IntPtr.Zero);
                            RightSideFlag = false;
                            // buttonDown is cleared along with the side flag, so a further empty
                            // report takes the else branch instead of repeating the swipe message.
                            buttonDown = false;
                            return;
                        }

                        if (LeftSideFlag && !TopSideFlag && !BottomSideFlag)
                        {
                            SendMessage(lightPenHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_LEFTSIDE, IntPtr.Zero, IntPtr.Zero);
                            LeftSideFlag = false;
                            buttonDown = false;
                            return;
                        }

                        if (TopSideFlag && !RightSideFlag && !LeftSideFlag)
                        {
                            SendMessage(lightPenHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_TOPSIDE, IntPtr.Zero, IntPtr.Zero);
                            TopSideFlag = false;
                            buttonDown = false;
                            return;
                        }

                        if (BottomSideFlag && !RightSideFlag && !LeftSideFlag)
                        {
                            SendMessage(lightPenHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                            SendMessage(lightPenLiteHandle, WM_BOTTOMSIDE, IntPtr.Zero, IntPtr.Zero);
                            BottomSideFlag = false;
                            buttonDown = false;
                            return;
                        }

                        RightSideFlag = LeftSideFlag = TopSideFlag = BottomSideFlag = false;

                        // LEFTUP (0x0004) without MOVE releases the button at the current cursor
                        // position.
                        INPUT[] Inputs = new INPUT[1];
                        Inputs[0].type = 0;
                        Inputs[0].mi.dx = 0;
                        Inputs[0].mi.dy = 0;
                        Inputs[0].mi.mouseData = 0;
                        Inputs[0].mi.dwFlags = 0x0004;
                        Inputs[0].mi.time = 0;
                        Inputs[0].mi.dwExtraInfo = IntPtr.Zero;
                        if (MouseorPoint == false)
                             Win32Api.SendInput(1, Inputs, Marshal.SizeOf(Inputs[0]));
                        // Clearing cursorControl sends the next press through the first-frame
                        // branch and lets calibration take points again.
                        cursorControl = false;
                        buttonDown = false;
                        RKeyFlag = false;
                    }
                    else
                    {
                        if (MouseorPoint) //AP
                        {
                            IntPtr whiteBoardHandle = FindWindow(null, "Dual Pen White Board");
                            SendMessage(whiteBoardHandle, WM_AP, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
                }
            }
        }
    }
}
