/*
 * Matches new light-point detections to up to five tracked pens, packs the latest tracked
 * positions into HID output reports, and forwards point sets to another window as comma-separated
 * text. IDCheckFunction reads each pen's point history (ePoint1 to ePoint5), its last-frame flag
 * (oldPenNUse) and its distance limit (oldspeedN). It appends matched points to those histories,
 * sets penNUse, and removes consumed points from the caller's list. The two report builders read
 * only the last entry of the history they are given, so a pen's point must be appended before its
 * report is built. The SendLight methods do not touch the tracking state, and the DEVMODE layout
 * and the two enums are marshalled declarations of display-mode values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using ObdaNor.Res.LangStr;
using System.Windows.Forms;

namespace ObdaNor
{
    public partial class LightPenForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sequential layout keeps the fields in declaration order. With CharSet.Auto the two fixed
        /// strings marshal as Unicode on current Windows, so when this struct goes to native code
        /// dmSize should equal Marshal.SizeOf of this type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEVMODE
        {
            /// <summary>
            /// Each DM_ constant is a single bit (2^19, 2^20 and 2^22 here), so they can be OR'd
            /// together into dmFields to mark which of the matching fields carry values.
            /// </summary>
            public const int DM_PELSWIDTH = 524288;

            public const int DM_PELSHEIGHT = 1048576;

            public const int DM_DISPLAYFREQUENCY = 4194304;

            private const int CCHDEVICENAME = 32;

            private const int CCHFORMNAME = 32;

            /// <summary>
            /// ByValTStr with SizeConst 32 marshals the string inline as a fixed 32-character array
            /// that includes the terminator, so a longer name does not fit whole.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;

            public short dmSpecVersion;

            public short dmDriverVersion;

            public short dmSize;

            public short dmDriverExtra;

            public int dmFields;

            public int dmPositionX;

            public int dmPositionY;

            /// <summary>
            /// The enum's underlying type is int, so this field stays 4 bytes wide, like the int
            /// fields around it.
            /// </summary>
            public DisplayOrientation dmDisplayOrientation;

            public int dmDisplayFixedOutput;

            public short dmColor;

            public short dmDuplex;

            public short dmYResolution;

            public short dmTTOption;

            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;

            public short dmLogPixels;

            public int dmBitsPerPel;

            /// <summary>
            /// Width, height and frequency are meant to be read together with the DM_PELSWIDTH,
            /// DM_PELSHEIGHT and DM_DISPLAYFREQUENCY bits in dmFields.
            /// </summary>
            public int dmPelsWidth;

            public int dmPelsHeight;

            public int dmDisplayFlags;

            public int dmDisplayFrequency;

            public int dmICMMethod;

            public int dmICMIntent;

            public int dmMediaType;

            public int dmDitherType;

            public int dmReserved1;

            public int dmReserved2;

            public int dmPanningWidth;

            public int dmPanningHeight;
        }

        /// <summary>
        /// Each step is one further quarter turn from the default orientation.
        /// </summary>
        public enum DisplayOrientation
        {
            DEFAULT = 0,
            Rotate90 = 1,
            Rotate180 = 2,
            Rotate270 = 3
        }

        /// <summary>
        /// Every value is a distinct bit (CDS_RESET is 2^30 and CDS_NORESET is 2^28), so the flags
        /// can be combined with bitwise OR.
        /// </summary>
        public enum DeviceFlags
        {
            CDS_UPDATEREGISTRY = 1,
            CDS_TEST = 2,
            CDS_FULLSCREEN = 4,
            CDS_GLOBAL = 8,
            CDS_SET_PRIMARY = 16,
            CDS_VIDEOPARAMETERS = 32,
            CDS_RESET = 1073741824,
            CDS_NORESET = 268435456
        }

        /// <summary>
        /// Runs four passes over the new points. Phase 1 lets each pen that was active last frame
        /// claim its nearest point within its limit. Phase 2 settles points claimed by several
        /// pens. Phase 3 lets unmatched returning pens rescan what is left. Phase 4 hands leftovers
        /// to idle pens. Points that get assigned are removed from checkDisPoints, and the caller
        /// sees that through ref. For any pen with oldPenNUse true, its history must be non-empty,
        /// because its last entry is indexed.
        /// </summary>
        private void IDCheckFunction(ref List<Point> checkDisPoints)
        {
            // Indexed by each point's position in the list as passed in. It counts how many pens
            // chose that point in phase 1.
            int[] matchCounts = new int[checkDisPoints.Count];
            double distance1 = 0.0;
            double distance2 = 0.0;
            double distance3 = 0.0;
            double distance4 = 0.0;
            double distance5 = 0.0;
            // A pen skipped in phase 1 keeps nearestIndexN at -1. Phase 2 compares nearestIndexN
            // with real indexes, so such a pen is never counted there.
            double minDistance1 = -1.0;
            double minDistance2 = -1.0;
            double minDistance3 = -1.0;
            double minDistance4 = -1.0;
            double minDistance5 = -1.0;
            int nearestIndex1 = -1;
            int nearestIndex2 = -1;
            int nearestIndex3 = -1;
            int nearestIndex4 = -1;
            int nearestIndex5 = -1;
            // The claimed point is kept by value, so phase 2 can remove it with Remove, which
            // finds it by equality rather than by its shifting index.
            Point nearestPoint1 = default(Point);
            Point nearestPoint2 = default(Point);
            Point nearestPoint3 = default(Point);
            Point nearestPoint4 = default(Point);
            Point nearestPoint5 = default(Point);
            // Seeding the minimum with the distance to point 0 and starting the loop at 0 makes
            // the first iteration set nearestIndex1. Because the test is >=, ties go to the later
            // index. Example: last position (100,100), points (110,100) and (300,300), distances
            // 10 and about 282.8, so index 0 wins.
            if (oldPen1Use && checkDisPoints.Count > 0)
            {
                minDistance1 = Math.Sqrt(Math.Pow(ePoint1[ePoint1.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint1[ePoint1.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int i = 0; i < checkDisPoints.Count; i++)
                {
                    distance1 = Math.Sqrt(Math.Pow(ePoint1[ePoint1.Count - 1].X - checkDisPoints[i].X, 2.0) + Math.Pow(ePoint1[ePoint1.Count - 1].Y - checkDisPoints[i].Y, 2.0));
                    if (minDistance1 >= distance1)
                    {
                        minDistance1 = distance1;
                        nearestIndex1 = i;
                    }
                }
                // The limit is strict, so a distance equal to oldspeed1 is not claimed. A pen that
                // fails here stays unmatched this frame. Phase 3 searches a subset of these same
                // points with the same limit, and phase 4 skips pens that were active last frame.
                if (minDistance1 < oldspeed1)
                {
                    matchCounts[nearestIndex1]++;
                    nearestPoint1 = checkDisPoints[nearestIndex1];
                }
            }
            // Pens 2 to 5 repeat the same search against the same full list. Claims are
            // independent, so several pens can pick the same point and raise its count above 1.
            if (oldPen2Use && checkDisPoints.Count > 0)
            {
                minDistance2 = Math.Sqrt(Math.Pow(ePoint2[ePoint2.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint2[ePoint2.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int j = 0; j < checkDisPoints.Count; j++)
                {
                    distance2 = Math.Sqrt(Math.Pow(ePoint2[ePoint2.Count - 1].X - checkDisPoints[j].X, 2.0) + Math.Pow(ePoint2[ePoint2.Count - 1].Y - checkDisPoints[j].Y, 2.0));
                    if (minDistance2 >= distance2)
                    {
                        minDistance2 = distance2;
                        nearestIndex2 = j;
                    }
                }
                if (minDistance2 < oldspeed2)
                {
                    matchCounts[nearestIndex2]++;
                    nearestPoint2 = checkDisPoints[nearestIndex2];
                }
            }
            if (oldPen3Use && checkDisPoints.Count > 0)
            {
                minDistance3 = Math.Sqrt(Math.Pow(ePoint3[ePoint3.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint3[ePoint3.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int k = 0; k < checkDisPoints.Count; k++)
                {
                    distance3 = Math.Sqrt(Math.Pow(ePoint3[ePoint3.Count - 1].X - checkDisPoints[k].X, 2.0) + Math.Pow(ePoint3[ePoint3.Count - 1].Y - checkDisPoints[k].Y, 2.0));
                    if (minDistance3 >= distance3)
                    {
                        minDistance3 = distance3;
                        nearestIndex3 = k;
                    }
                }
                if (minDistance3 < oldspeed3)
                {
                    matchCounts[nearestIndex3]++;
                    nearestPoint3 = checkDisPoints[nearestIndex3];
                }
            }
            if (oldPen4Use && checkDisPoints.Count > 0)
            {
                minDistance4 = Math.Sqrt(Math.Pow(ePoint4[ePoint4.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint4[ePoint4.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int l = 0; l < checkDisPoints.Count; l++)
                {
                    distance4 = Math.Sqrt(Math.Pow(ePoint4[ePoint4.Count - 1].X - checkDisPoints[l].X, 2.0) + Math.Pow(ePoint4[ePoint4.Count - 1].Y - checkDisPoints[l].Y, 2.0));
                    if (minDistance4 >= distance4)
                    {
                        minDistance4 = distance4;
                        nearestIndex4 = l;
                    }
                }
                if (minDistance4 < oldspeed4)
                {
                    matchCounts[nearestIndex4]++;
                    nearestPoint4 = checkDisPoints[nearestIndex4];
                }
            }
            if (oldPen5Use && checkDisPoints.Count > 0)
            {
                minDistance5 = Math.Sqrt(Math.Pow(ePoint5[ePoint5.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint5[ePoint5.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int m = 0; m < checkDisPoints.Count; m++)
                {
                    distance5 = Math.Sqrt(Math.Pow(ePoint5[ePoint5.Count - 1].X - checkDisPoints[m].X, 2.0) + Math.Pow(ePoint5[ePoint5.Count - 1].Y - checkDisPoints[m].Y, 2.0));
                    if (minDistance5 >= distance5)
                    {
                        minDistance5 = distance5;
                        nearestIndex5 = m;
                    }
                }
                if (minDistance5 < oldspeed5)
                {
                    matchCounts[nearestIndex5]++;
                    nearestPoint5 = checkDisPoints[nearestIndex5];
                }
            }
            // Phase 2: only points claimed by two or more pens are settled here, and the claiming
            // pen with the smallest distance gets the point. A point claimed by a single pen is not
            // assigned here. That pen still has penNUse false and picks the point up in phase 3.
            for (int n = 0; n <= matchCounts.GetUpperBound(0); n++)
            {
                if (matchCounts[n] <= 1)
                {
                    continue;
                }
                // Both arrays are sized by the claim count. The five checks below re-test the same
                // conditions that raised matchCounts[n], so they fill exactly that many entries.
                double[] distances = new double[matchCounts[n]];
                int[] penIds = new int[matchCounts[n]];
                int count = 0;
                if (nearestIndex1 == n && minDistance1 < oldspeed1)
                {
                    distances[count] = minDistance1;
                    penIds[count] = 1;
                    count++;
                }
                if (nearestIndex2 == n && minDistance2 < oldspeed2)
                {
                    distances[count] = minDistance2;
                    penIds[count] = 2;
                    count++;
                }
                if (nearestIndex3 == n && minDistance3 < oldspeed3)
                {
                    distances[count] = minDistance3;
                    penIds[count] = 3;
                    count++;
                }
                if (nearestIndex4 == n && minDistance4 < oldspeed4)
                {
                    distances[count] = minDistance4;
                    penIds[count] = 4;
                    count++;
                }
                if (nearestIndex5 == n && minDistance5 < oldspeed5)
                {
                    distances[count] = minDistance5;
                    penIds[count] = 5;
                    count++;
                }
                // Sorting by distance, with penIds carried along, puts the closest pen's id at
                // index 0. If distances tie, the order of the tied pens is not defined.
                Array.Sort(distances, penIds);
                // Only the winner is handled. It appends its remembered point, and the first equal
                // point is removed from the list. Losing pens keep penNUse unchanged, so phase 3
                // can give them a different point. Example: pens 1 and 2 both pick point 0 at
                // distances 10 and 20, so pen 1 gets it and pen 2 rescans later.
                if (penIds[0] == 1)
                {
                    ePoint1.Add(nearestPoint1);
                    checkDisPoints.Remove(nearestPoint1);
                    pen1Use = true;
                }
                else if (penIds[0] == 2)
                {
                    ePoint2.Add(nearestPoint2);
                    checkDisPoints.Remove(nearestPoint2);
                    pen2Use = true;
                }
                else if (penIds[0] == 3)
                {
                    ePoint3.Add(nearestPoint3);
                    checkDisPoints.Remove(nearestPoint3);
                    pen3Use = true;
                }
                else if (penIds[0] == 4)
                {
                    ePoint4.Add(nearestPoint4);
                    checkDisPoints.Remove(nearestPoint4);
                    pen4Use = true;
                }
                else if (penIds[0] == 5)
                {
                    ePoint5.Add(nearestPoint5);
                    checkDisPoints.Remove(nearestPoint5);
                    pen5Use = true;
                }
            }
            // Phase 3 for pen 1 covers only a pen that was active last frame and has no point yet.
            // It rescans the points left after phase 2 with the same nearest-within-limit rule and
            // tie handling. Pens are served in order 1 to 5, so a point taken by pen 1 is no
            // longer there for pen 2.
            if (oldPen1Use && !pen1Use && checkDisPoints.Count > 0)
            {
                int bestIndex = 0;
                double bestDistance = Math.Sqrt(Math.Pow(ePoint1[ePoint1.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint1[ePoint1.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int index = 0; index < checkDisPoints.Count; index++)
                {
                    distance1 = Math.Sqrt(Math.Pow(ePoint1[ePoint1.Count - 1].X - checkDisPoints[index].X, 2.0) + Math.Pow(ePoint1[ePoint1.Count - 1].Y - checkDisPoints[index].Y, 2.0));
                    if (bestDistance >= distance1)
                    {
                        bestDistance = distance1;
                        bestIndex = index;
                    }
                }
                if (bestDistance < oldspeed1)
                {
                    ePoint1.Add(checkDisPoints[bestIndex]);
                    // RemoveAt by index is valid here because bestIndex came from a scan of the
                    // current list.
                    checkDisPoints.RemoveAt(bestIndex);
                    pen1Use = true;
                }
            }
            // Works like pen 1, but sees the list after any point pen 1 took in phase 3.
            if (oldPen2Use && !pen2Use && checkDisPoints.Count > 0)
            {
                int bestIndex = 0;
                double bestDistance = Math.Sqrt(Math.Pow(ePoint2[ePoint2.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint2[ePoint2.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int index = 0; index < checkDisPoints.Count; index++)
                {
                    distance2 = Math.Sqrt(Math.Pow(ePoint2[ePoint2.Count - 1].X - checkDisPoints[index].X, 2.0) + Math.Pow(ePoint2[ePoint2.Count - 1].Y - checkDisPoints[index].Y, 2.0));
                    if (bestDistance >= distance2)
                    {
                        bestDistance = distance2;
                        bestIndex = index;
                    }
                }
                if (bestDistance < oldspeed2)
                {
                    ePoint2.Add(checkDisPoints[bestIndex]);
                    checkDisPoints.RemoveAt(bestIndex);
                    pen2Use = true;
                }
            }
            if (oldPen3Use && !pen3Use && checkDisPoints.Count > 0)
            {
                int bestIndex = 0;
                double bestDistance = Math.Sqrt(Math.Pow(ePoint3[ePoint3.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint3[ePoint3.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int index = 0; index < checkDisPoints.Count; index++)
                {
                    distance3 = Math.Sqrt(Math.Pow(ePoint3[ePoint3.Count - 1].X - checkDisPoints[index].X, 2.0) + Math.Pow(ePoint3[ePoint3.Count - 1].Y - checkDisPoints[index].Y, 2.0));
                    if (bestDistance >= distance3)
                    {
                        bestDistance = distance3;
                        bestIndex = index;
                    }
                }
                if (bestDistance < oldspeed3)
                {
                    ePoint3.Add(checkDisPoints[bestIndex]);
                    checkDisPoints.RemoveAt(bestIndex);
                    pen3Use = true;
                }
            }
            if (oldPen4Use && !pen4Use && checkDisPoints.Count > 0)
            {
                int bestIndex = 0;
                double bestDistance = Math.Sqrt(Math.Pow(ePoint4[ePoint4.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint4[ePoint4.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int index = 0; index < checkDisPoints.Count; index++)
                {
                    distance4 = Math.Sqrt(Math.Pow(ePoint4[ePoint4.Count - 1].X - checkDisPoints[index].X, 2.0) + Math.Pow(ePoint4[ePoint4.Count - 1].Y - checkDisPoints[index].Y, 2.0));
                    if (bestDistance >= distance4)
                    {
                        bestDistance = distance4;
                        bestIndex = index;
                    }
                }
                if (bestDistance < oldspeed4)
                {
                    ePoint4.Add(checkDisPoints[bestIndex]);
                    checkDisPoints.RemoveAt(bestIndex);
                    pen4Use = true;
                }
            }
            if (oldPen5Use && !pen5Use && checkDisPoints.Count > 0)
            {
                int bestIndex = 0;
                double bestDistance = Math.Sqrt(Math.Pow(ePoint5[ePoint5.Count - 1].X - checkDisPoints[0].X, 2.0) + Math.Pow(ePoint5[ePoint5.Count - 1].Y - checkDisPoints[0].Y, 2.0));
                for (int index = 0; index < checkDisPoints.Count; index++)
                {
                    distance5 = Math.Sqrt(Math.Pow(ePoint5[ePoint5.Count - 1].X - checkDisPoints[index].X, 2.0) + Math.Pow(ePoint5[ePoint5.Count - 1].Y - checkDisPoints[index].Y, 2.0));
                    if (bestDistance >= distance5)
                    {
                        bestDistance = distance5;
                        bestIndex = index;
                    }
                }
                if (bestDistance < oldspeed5)
                {
                    ePoint5.Add(checkDisPoints[bestIndex]);
                    checkDisPoints.RemoveAt(bestIndex);
                    pen5Use = true;
                }
            }
            // Every point has been consumed, so no idle pen needs a new one.
            if (checkDisPoints.Count <= 0)
            {
                return;
            }
            // Each remaining point is offered to the lowest-numbered pen that is free this frame
            // and was idle last frame. A pen that was active last frame but is now unmatched is
            // not handed a new point in this pass. Once no such pen is left, the rest stay.
            for (int pointIndex = 0; pointIndex < checkDisPoints.Count;)
            {
                // pointIndex never advances. Each RemoveAt shifts the next point down to index 0,
                // so the loop ends when the list is empty or no idle pen is left. Example: pens 1
                // and 3 idle with two points left gives the first point to pen 1 and the second to
                // pen 3.
                if (!pen1Use && !oldPen1Use)
                {
                    ePoint1.Add(checkDisPoints[pointIndex]);
                    checkDisPoints.RemoveAt(pointIndex);
                    pen1Use = true;
                }
                else if (!pen2Use && !oldPen2Use)
                {
                    ePoint2.Add(checkDisPoints[pointIndex]);
                    checkDisPoints.RemoveAt(pointIndex);
                    pen2Use = true;
                }
                else if (!pen3Use && !oldPen3Use)
                {
                    ePoint3.Add(checkDisPoints[pointIndex]);
                    checkDisPoints.RemoveAt(pointIndex);
                    pen3Use = true;
                }
                else if (!pen4Use && !oldPen4Use)
                {
                    ePoint4.Add(checkDisPoints[pointIndex]);
                    checkDisPoints.RemoveAt(pointIndex);
                    pen4Use = true;
                }
                else if (!pen5Use && !oldPen5Use)
                {
                    ePoint5.Add(checkDisPoints[pointIndex]);
                    checkDisPoints.RemoveAt(pointIndex);
                    pen5Use = true;
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Packs one contact from the last point in ePoint into bufferW. It maps id1 values 1 to 5
        /// to slots 0 to 4, and any other id leaves slot 0. ePoint must be non-empty. Only bufferW
        /// and NumberOfBytesWrite are changed through the ref parameters.
        /// </summary>
        private void sendOnePointInput(ref byte[] bufferW, ref List<Point> ePoint, ref IntPtr OpenHIDHandle, ref Win32Api.HidCaps OpenCapabilities, ref uint NumberOfBytesWrite, int id1)
        {
            byte penId = 0;
            if (id1 == 1)
            {
                penId = 0;
            }
            if (id1 == 2)
            {
                penId = 1;
            }
            if (id1 == 3)
            {
                penId = 2;
            }
            if (id1 == 4)
            {
                penId = 3;
            }
            if (id1 == 5)
            {
                penId = 4;
            }
            // Byte 0 is fixed at 1 and bytes 1 to 3 are cleared. Byte 4 holds 7, the same value
            // that opens the second contact at byte 10 in the two-point report.
            bufferW[0] = 1;
            bufferW[1] = 0;
            bufferW[2] = 0;
            bufferW[3] = 0;
            bufferW[4] = 7;
            bufferW[5] = penId;
            // X is scaled from pixels to the range 0 to 32768 and stored little-endian in two
            // bytes. Example: width 1920 and X 960 give 16384 (0x4000), so byte 6 is 0x00 and byte
            // 7 is 0x40. Bytes 8 and 9 hold Y scaled by height the same way.
            bufferW[6] = (byte)((int)(ePoint[ePoint.Count - 1].X * (32768f / screenWidth)) & 0xFF);
            bufferW[7] = (byte)(((int)(ePoint[ePoint.Count - 1].X * (32768f / screenWidth)) & 0xFF00) >> 8);
            bufferW[8] = (byte)((int)(ePoint[ePoint.Count - 1].Y * (32768f / screenHeight)) & 0xFF);
            bufferW[9] = (byte)(((int)(ePoint[ePoint.Count - 1].Y * (32768f / screenHeight)) & 0xFF00) >> 8);
            // Bytes 10 to 13 carry the low 16 bits of the raw pixel X and Y, little-endian.
            byte[] xBytes = BitConverter.GetBytes(ePoint[ePoint.Count - 1].X);
            byte[] yBytes = BitConverter.GetBytes(ePoint[ePoint.Count - 1].Y);
            bufferW[10] = xBytes[0];
            bufferW[11] = xBytes[1];
            bufferW[12] = yBytes[0];
            bufferW[13] = yBytes[1];
            // Byte 16 holds the number of contacts in the report, which is 2 in
            // sendTwoPointsInput.
            bufferW[16] = 1;
            // When MouseorPoint is true the buffer is still filled but nothing is written, so
            // NumberOfBytesWrite keeps its previous value.
            if (!MouseorPoint)
            {
                // Writes OutputReportByteLength bytes from bufferW, so the buffer must be at least
                // that long and at least 17 bytes for the indexes used above.
                Win32Api.WriteFile(OpenHIDHandle, bufferW, OpenCapabilities.OutputReportByteLength, out NumberOfBytesWrite, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Packs two contacts into one report, 6 bytes each: the value 7, the slot, X low and high,
        /// Y low and high. The first contact fills bytes 4 to 9 and the second fills bytes 10 to
        /// 15. Here bytes 10 to 13 hold the second contact, not raw pixels as in the one-point
        /// report. Both lists must be non-empty.
        /// </summary>
        private void sendTwoPointsInput(ref byte[] bufferW, ref List<Point> ePoint1, ref List<Point> ePoint2, ref IntPtr OpenHIDHandle, ref Win32Api.HidCaps OpenCapabilities, ref uint NumberOfBytesWrite, int id1, int id2)
        {
            byte penId1 = 0;
            if (id1 == 1)
            {
                penId1 = 0;
            }
            if (id1 == 2)
            {
                penId1 = 1;
            }
            if (id1 == 3)
            {
                penId1 = 2;
            }
            if (id1 == 4)
            {
                penId1 = 3;
            }
            if (id1 == 5)
            {
                penId1 = 4;
            }
            // Uses the same 1-to-5 to 0-to-4 mapping as penId1, with 0 for any other id.
            byte penId2 = 0;
            if (id2 == 1)
            {
                penId2 = 0;
            }
            if (id2 == 2)
            {
                penId2 = 1;
            }
            if (id2 == 3)
            {
                penId2 = 2;
            }
            if (id2 == 4)
            {
                penId2 = 3;
            }
            if (id2 == 5)
            {
                penId2 = 4;
            }
            bufferW[0] = 1;
            bufferW[1] = 0;
            bufferW[2] = 0;
            bufferW[3] = 0;
            bufferW[4] = 7;
            bufferW[5] = penId1;
            // Uses the same 0 to 32768 scaling as the one-point report, applied to the last point
            // of ePoint1.
            bufferW[6] = (byte)((int)(ePoint1[ePoint1.Count - 1].X * (32768f / screenWidth)) & 0xFF);
            bufferW[7] = (byte)(((int)(ePoint1[ePoint1.Count - 1].X * (32768f / screenWidth)) & 0xFF00) >> 8);
            bufferW[8] = (byte)((int)(ePoint1[ePoint1.Count - 1].Y * (32768f / screenHeight)) & 0xFF);
            bufferW[9] = (byte)(((int)(ePoint1[ePoint1.Count - 1].Y * (32768f / screenHeight)) & 0xFF00) >> 8);
            bufferW[10] = 7;
            bufferW[11] = penId2;
            // The second contact is scaled the same way from the last point of ePoint2.
            bufferW[12] = (byte)((int)(ePoint2[ePoint2.Count - 1].X * (32768f / screenWidth)) & 0xFF);
            bufferW[13] = (byte)(((int)(ePoint2[ePoint2.Count - 1].X * (32768f / screenWidth)) & 0xFF00) >> 8);
            bufferW[14] = (byte)((int)(ePoint2[ePoint2.Count - 1].Y * (32768f / screenHeight)) & 0xFF);
            bufferW[15] = (byte)(((int)(ePoint2[ePoint2.Count - 1].Y * (32768f / screenHeight)) & 0xFF00) >> 8);
            // Count byte is 2, matching the two contacts packed above.
            bufferW[16] = 2;
            if (!MouseorPoint)
            {
                Win32Api.WriteFile(OpenHIDHandle, bufferW, OpenCapabilities.OutputReportByteLength, out NumberOfBytesWrite, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Formats a count followed by x,y pairs and sends the text to a window found by title.
        /// Example: (10,20), (30,40) and (50,60) give "3,10,20,30,40,50,60", which is 19
        /// characters.
        /// </summary>
        public void SendLightThreePoint(Point Newpoint, Point Newpoint2, Point Newpoint3)
        {
            string text = "3," + Newpoint.X + "," + Newpoint.Y + "," + Newpoint2.X + "," + Newpoint2.Y + "," + Newpoint3.X + "," + Newpoint3.Y;
            // Copies the text into unmanaged memory as ANSI with a terminating null. cbData uses
            // text.Length, so the receiver gets the characters without the terminator. The text
            // holds only digits, commas and minus signs, so one character equals one byte.
            IntPtr hglobal = Marshal.StringToHGlobalAnsi(text);
            // A null class name matches a window of any class whose title is exactly this string.
            // FindWindow returns zero when none exists.
            IntPtr hWnd = FindWindow(null, "Dual Pen White Board");
            COPYDATASTRUCT lParam = default(COPYDATASTRUCT);
            lParam.dwData = IntPtr.Zero;
            lParam.cbData = text.Length;
            lParam.lpData = hglobal;
            // SendMessage returns only after the receiving window has processed the message. That
            // is why the buffer is freed after this call and not before it, since the receiver
            // reads it through lpData.
            Win32Api.SendMessage(hWnd, 74u, 0u, ref lParam);
            Marshal.FreeHGlobal(hglobal);
        }

        /// <summary>
        /// Same flow as SendLightThreePoint, with the prefix 4 and four x,y pairs.
        /// </summary>
        public void SendLightFourPoint(Point Newpoint, Point Newpoint2, Point Newpoint3, Point Newpoint4)
        {
            string text = "4," + Newpoint.X + "," + Newpoint.Y + "," + Newpoint2.X + "," + Newpoint2.Y + "," + Newpoint3.X + "," + Newpoint3.Y + "," + Newpoint4.X + "," + Newpoint4.Y;
            IntPtr hglobal = Marshal.StringToHGlobalAnsi(text);
            IntPtr hWnd = FindWindow(null, "Dual Pen White Board");
            COPYDATASTRUCT lParam = default(COPYDATASTRUCT);
            lParam.dwData = IntPtr.Zero;
            lParam.cbData = text.Length;
            lParam.lpData = hglobal;
            Win32Api.SendMessage(hWnd, 74u, 0u, ref lParam);
            Marshal.FreeHGlobal(hglobal);
        }

        /// <summary>
        /// Same flow as SendLightThreePoint, with the prefix 5 and five x,y pairs.
        /// </summary>
        public void SendLightFivePoint(Point Newpoint, Point Newpoint2, Point Newpoint3, Point Newpoint4, Point Newpoint5)
        {
            string text = "5," + Newpoint.X + "," + Newpoint.Y + "," + Newpoint2.X + "," + Newpoint2.Y + "," + Newpoint3.X + "," + Newpoint3.Y + "," + Newpoint4.X + "," + Newpoint4.Y + "," + Newpoint5.X + "," + Newpoint5.Y;
            IntPtr hglobal = Marshal.StringToHGlobalAnsi(text);
            IntPtr hWnd = FindWindow(null, "Dual Pen White Board");
            COPYDATASTRUCT lParam = default(COPYDATASTRUCT);
            lParam.dwData = IntPtr.Zero;
            lParam.cbData = text.Length;
            lParam.lpData = hglobal;
            Win32Api.SendMessage(hWnd, 74u, 0u, ref lParam);
            Marshal.FreeHGlobal(hglobal);
        }

        /// <summary>
        /// Signature for a handler that receives one raw byte buffer.
        /// </summary>
        public delegate void HIDProcDelegate(byte[] buffer);
    }
}
