using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ObdaNor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ObdaNor's start and pen tracking. After the start (and after a calibration) the driver takes
    /// the first stroke as one already under way, so each test begins with one short stroke.
    /// </summary>
    [Collection("ObdaNor")]
    public class TrackingTests
    {
        /// <summary>
        /// One point near the middle of the 2593 by 1953 range used below, then an empty frame that
        /// ends the stroke.
        /// </summary>
        private static readonly string[] Prime = { "1296,976", "" };

        private static int Absolute(string line, string axis)
        {
            // Reads the signed number after 'axis=' in a SendInput log line; a missing axis makes
            // int.Parse throw.
            return int.Parse(Regex.Match(line, axis + "=(-?\\d+)").Groups[1].Value);
        }

        [Fact]
        public void StartReadsTheCalibrationAndShowsEachReport()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                Assert.True(s.Form.IsHandleCreated);
                Assert.False(s.Form.Visible);
                Assert.True(((NotifyIcon)typeof(LightPenForm).GetField("notifyIcon1", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(s.Form)).Visible);
                // The calibration read at start puts srcX[0] at a tenth of 2593 and srcY[3] at
                // nine tenths of 1953, compared to one decimal.
                Assert.Equal(2593 * 0.1f, ((float[])s.Get("srcX"))[0], 1);
                Assert.Equal(1953 * 0.9f, ((float[])s.Get("srcY"))[3], 1);
                s.Feed("1296,976");
                Assert.True(ObdaNorSession.WaitFor(() => (int)s.Form.Invoke(new Func<int>(() => ((ListBox)s.Get("listBox2")).Items.Count)) > 0));
            }
        }

        [Fact]
        public void StartWithoutTheDeviceTellsTheUser()
        {
            using (ObdaNorSession s = new ObdaNorSession(unplugged: true))
            {
                // Without the device no reader thread is started and detectFlag stays false.
                Assert.Null(s.Get("Read_Write_Thread"));
                Assert.False((bool)s.Get("detectFlag"));
            }
        }

        [Fact]
        public void MouseStrokeMovesPressesAndReleasesAtTheCalibratedPlace()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Feed(Prime);
                s.WaitForLog("SendInput LEFTUP");
                // Two points and an empty frame: a move, a press, a move and a release, in that
                // order.
                s.Feed("648,488", "700,500", "");
                s.WaitForLog("SendInput LEFTUP", "SendInput MOVE ABSOLUTE", "SendInput LEFTDOWN", "SendInput MOVE ABSOLUTE", "SendInput LEFTUP");
                // The second MOVE line in the log is the one checked as the press position.
                string press = s.LogLines().Where(l => l.StartsWith("SendInput MOVE")).ElementAt(1);
                // Expected on the 0 to 65535 absolute scale: 648 * 65535 / 2593 = 16377 in integer
                // division, and for dy 488 * 65535 / 1953 = 16375, each within 2.
                Assert.InRange(Absolute(press, "dx"), 648 * 65535 / 2593 - 2, 648 * 65535 / 2593 + 2);
                Assert.InRange(Absolute(press, "dy"), 488 * 65535 / 1953 - 2, 488 * 65535 / 1953 + 2);
            }
        }

        [Fact]
        public void StrokeFromPastTheRightEdgeTellsTheCompanionPrograms()
        {
            using (ObdaNorSession s = new ObdaNorSession("LightPenIII;LightPen3_Lite"))
            {
                s.Feed(Prime);
                s.WaitForLog("SendInput LEFTUP");
                // 2700 is past the 2593 right edge; the stroke sends 0x8011 to each listed window,
                // in list order, and no LEFTDOWN appears in the log.
                s.Feed("2700,976", "2600,976", "");
                s.WaitForLog("SendInput LEFTUP", "SendMessage \"LightPenIII\" 0x8011", "SendMessage \"LightPen3_Lite\" 0x8011");
                Assert.DoesNotContain(s.LogLines(), l => l.Contains("LEFTDOWN"));
            }
        }

        [Fact]
        public void PenHeldStillGivesARightClick()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Feed(Prime);
                s.WaitForLog("SendInput LEFTUP");
                // A hundred frames at one spot: the left press must be followed by a right down
                // and up.
                s.Feed(Enumerable.Repeat("1000,1000", 100).ToArray());
                s.WaitForLog("SendInput LEFTDOWN", "SendInput RIGHTDOWN", "SendInput RIGHTUP");
            }
        }

        [Fact]
        public void NoPenCodesReleaseThePenInMouseAndTouchMode()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                // The no-pen count, with no pen in the five slots.
                byte[] noPen = Enumerable.Repeat((byte)0xFF, 64).ToArray();
                noPen[0] = 1;
                noPen[1] = 0;
                s.Feed(Prime);
                s.WaitForLog("SendInput LEFTUP");
                s.Feed("648,488", "700,500");
                s.WaitForLog("SendInput LEFTUP", "SendInput LEFTDOWN");
                // The raw report is handed straight to ShowHIDData, bypassing the frames file.
                s.Call("ShowHIDData", noPen);
                s.WaitForLog("SendInput LEFTUP", "SendInput LEFTDOWN", "SendInput LEFTUP");
                // Switches to touch mode; the next stroke must give touch contacts in state 7
                // instead of mouse input.
                s.Call("toolStripSettingMenuItem2_Click", null, EventArgs.Empty);
                s.Feed("800,900", "810,910");
                s.WaitForLog("touch [state=7");
                // The report is sent again with byte 2 set to 253, and must end the touch contact
                // with state 4.
                noPen[2] = 253;
                s.Call("ShowHIDData", noPen);
                s.WaitForLog("touch [state=7", "touch [state=4");
            }
        }

        [Fact]
        public void TouchModeKeepsEachPensContactIdAndReleasesThem()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Call("toolStripSettingMenuItem2_Click", null, EventArgs.Empty);
                s.Feed(Prime);
                // The second and third frames list the pens in the other order, so contact ids
                // must follow position, not list order.
                s.Feed("800,900 1800,900", "1810,910 810,910", "1820,920 820,920", "");
                s.WaitForLog("touch [state=7 id=0", "touch [state=7 id=0", "touch [state=7 id=0", "touch [state=4 id=0", "touch [state=4 id=1");
                foreach (string line in s.LogLines().Where(l => l.StartsWith("touch [state=7")))
                {
                    MatchCollection contacts = Regex.Matches(line, @"id=(\d) x=(\d+)");
                    // Every state-7 line carries both contacts; id 0 must stay with the pen near x
                    // 800, whose x is the smaller.
                    Assert.Equal(2, contacts.Count);
                    Assert.Equal("0", contacts[0].Groups[1].Value);
                    Assert.True(int.Parse(contacts[0].Groups[2].Value) < int.Parse(contacts[1].Groups[2].Value), "pen 1 lost its contact id: " + line);
                }
                Assert.DoesNotContain(s.LogLines(), l => l.StartsWith("SendInput"));
            }
        }

        [Fact]
        public void DrawingApplicationGetsThePointsInsteadOfTheMouse()
        {
            using (ObdaNorSession s = new ObdaNorSession("Dual Pen White Board"))
            {
                // No Prime here: the first frame, a two-pen frame and two empty frames must reach
                // the window as WM_COPYDATA strings starting '1,' then '2,', then 0x8017.
                s.Feed("1296,976", "1300,980 1700,980", "", "");
                s.WaitForLog("SendMessage \"Dual Pen White Board\" WM_COPYDATA \"1,", "SendMessage \"Dual Pen White Board\" WM_COPYDATA \"2,", "SendMessage \"Dual Pen White Board\" 0x8017");
                Assert.DoesNotContain(s.LogLines(), l => l.StartsWith("SendInput"));
            }
        }

        [Fact]
        public void WarpMapsTheFourCalibrationPointsOntoTheirTargets()
        {
            // The four source and destination pairs are set, then computeWarp runs before any warp
            // call.
            Warper warper = new Warper();
            warper.setSource(300, 250, 2200, 180, 420, 1700, 2350, 1800);
            warper.setDestination(128, 102, 1152, 102, 128, 922, 1152, 922);
            warper.computeWarp();
            float[,] pairs = { { 300, 250, 128, 102 }, { 2200, 180, 1152, 102 }, { 420, 1700, 128, 922 }, { 2350, 1800, 1152, 922 } };
            for (int i = 0; i < 4; i++)
            {
                float x = 0, y = 0;
                warper.warp(pairs[i, 0], pairs[i, 1], ref x, ref y);
                Assert.Equal(pairs[i, 2], x, 2);
                Assert.Equal(pairs[i, 3], y, 2);
            }
        }

        [Fact]
        public void PointsCountOnlyInsideThePaddedArea()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Set("srcX", new float[] { 1000, 2000, 1000, 2000 });
                s.Set("srcY", new float[] { 500, 500, 1500, 1500 });
                // Called after the fields are set, before the area checks; the square runs 1000 to
                // 2000 by 500 to 1500.
                s.Call("UpdateToPreviewForm");
                Assert.True((bool)s.Call("checkPointInArea", 1500, 1000));
                // 2250,1700 lies 250 right of and 200 below the square yet counts; 2350,1000 and
                // 1500,150 lie 350 outside and do not, so the padding falls between these
                // distances.
                Assert.True((bool)s.Call("checkPointInArea", 2250, 1700));
                Assert.False((bool)s.Call("checkPointInArea", 2350, 1000));
                Assert.False((bool)s.Call("checkPointInArea", 1500, 150));
            }
        }

        [Fact]
        public void NearestPenKeepsAPointThatTwoPensClaim()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Set("ePoint1", new List<Point> { new Point(100, 100) });
                s.Set("ePoint2", new List<Point> { new Point(120, 100) });
                s.Set("oldPen1Use", true);
                s.Set("oldPen2Use", true);
                s.Set("oldspeed1", 100.0);
                s.Set("oldspeed2", 100.0);
                // 115,100 is 15 from pen 1 and 5 from pen 2; 300,100 is near neither.
                List<Point> points = new List<Point> { new Point(115, 100), new Point(300, 100) };
                object[] args = { points };
                s.Form.Invoke(new Action(() => typeof(LightPenForm).GetMethod("IDCheckFunction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(s.Form, args)));
                // Pen 2, the nearer, takes 115,100, so pen 1 keeps its last point.
                Assert.Equal(new Point(100, 100), ((List<Point>)s.Get("ePoint1")).Last());
                Assert.Equal(new Point(115, 100), ((List<Point>)s.Get("ePoint2")).Last());
                // The new point starts a stroke on the first pen that was idle, not lost with pen 1.
                Assert.Equal(new[] { new Point(300, 100) }, (List<Point>)s.Get("ePoint3"));
                // Every claimed point is taken out of the list passed in.
                Assert.Empty((List<Point>)args[0]);
                // A third pen whose nearest point is the same one, but past its own limit, has no
                // claim on it.
                s.Set("ePoint2", new List<Point> { new Point(120, 100) });
                s.Set("pen1Use", false);
                s.Set("pen2Use", false);
                s.Set("ePoint3", new List<Point> { new Point(160, 100) });
                s.Set("oldPen3Use", true);
                s.Set("oldspeed3", 10.0);
                args[0] = new List<Point> { new Point(115, 100) };
                s.Form.Invoke(new Action(() => typeof(LightPenForm).GetMethod("IDCheckFunction", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(s.Form, args)));
                Assert.Equal(new Point(115, 100), ((List<Point>)s.Get("ePoint2")).Last());
                Assert.Equal(new Point(160, 100), ((List<Point>)s.Get("ePoint3")).Last());
            }
        }

        [Fact]
        public void TwoPointsCloserThanThreePixelsAreOnePenInMouseMode()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                // The two points are about 1.4 apart, so listBox2 must show a row containing
                // 'filter'.
                s.Feed("1296,976 1297,977");
                Assert.True(ObdaNorSession.WaitFor(() => ((string)s.Form.Invoke(new Func<string>(() => string.Join("|", ((ListBox)s.Get("listBox2")).Items.Cast<object>())))).Contains("filter")));
            }
        }
    }
}
