using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObdaNor;
using Xunit;

namespace Tests
{
    [Collection("ObdaNor")]
    public class CalibrationPreviewTests
    {
        private static readonly string[] Corners = { "500,400", "500,400", "", "2000,400", "2000,400", "", "500,1500", "500,1500", "", "2000,1500", "2000,1500", "" };

        private static Form OpenForm(Func<Form, bool> match)
        {
            Form found = null;
            Assert.True(ObdaNorSession.WaitFor(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(match)) != null), "the form did not open");
            return found;
        }

        [Fact]
        public void CalibrationSavesTheWarpToFlashAndTrackingFollowsIt()
        {
            string flash;
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Form.BeginInvoke(new Action(() => s.Call("Calibration_Click", null, EventArgs.Empty)));
                Form calibration = OpenForm(f => f.FormBorderStyle == FormBorderStyle.None);
                Assert.Contains(calibration.Controls.OfType<Label>(), l => l.Text == ObdaNorSession.Text("Msg_Calibration"));
                PictureBox target = (PictureBox)s.Get("target");
                s.Feed(Corners.Take(3).ToArray());
                float right = Screen.PrimaryScreen.Bounds.Width * 0.9f - target.Width / 2;
                Assert.True(ObdaNorSession.WaitFor(() => Math.Abs(target.Location.X - right) <= 1), "the target did not move to the second corner");
                s.Feed(Corners.Skip(3).ToArray());
                Assert.Equal(ObdaNorSession.Text("Msg_CalibrationFinish"), OpenForm(f => f is DetectInterfereForm).Controls.OfType<Label>().Single().Text);
                Assert.True(ObdaNorSession.WaitFor(() => !Application.OpenForms.OfType<DetectInterfereForm>().Any()), "the finished box did not close itself");
                s.WaitForLog("flash write 500,400 2000,400 500,1500 2000,1500");
                s.Feed("1250,950", "", "500,400", "");
                s.WaitForLog("flash write", "SendInput LEFTUP", "SendInput MOVE ABSOLUTE dx=6553 dy=6553", "SendInput LEFTDOWN");
                flash = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
                File.Copy(s.Flash, flash);
            }
            using (ObdaNorSession again = new ObdaNorSession(flashFrom: flash))
            {
                Assert.Equal(new float[] { 500, 2000, 500, 2000 }, (float[])again.Get("srcX"));
                Assert.Equal(new float[] { 400, 400, 1500, 1500 }, (float[])again.Get("srcY"));
            }
            File.Delete(flash);
        }

        [Fact]
        public void EscapeCancelsTheCalibration()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Form.BeginInvoke(new Action(() => s.Call("Calibration_Click", null, EventArgs.Empty)));
                OpenForm(f => f.FormBorderStyle == FormBorderStyle.None);
                Assert.False((bool)s.Form.Invoke(new Func<bool>(() => ((ContextMenuStrip)s.Get("contextMenuStrip1")).Enabled)));
                s.Call("CalibrationForm_KeyDown", null, new KeyEventArgs(Keys.Escape));
                Assert.True((bool)s.Form.Invoke(new Func<bool>(() => ((ContextMenuStrip)s.Get("contextMenuStrip1")).Enabled)));
                Assert.Equal(0, (int)s.Get("calibrationState"));
                s.Feed("500,400", "");
                s.WaitForLog("mode normal", "mode normal", "SendInput MOVE ABSOLUTE", "SendInput LEFTUP");
                Assert.DoesNotContain(s.LogLines(), l => l.StartsWith("flash write"));
            }
        }

        [Fact]
        public void PreviewShowsThePensInTheCameraPictureAndExitRestoresTheDevice()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Feed(Enumerable.Repeat("400,300 1900,1500", 30).ToArray());
                s.Form.BeginInvoke(new Action(() => s.Call("PreviewWindow_Click", null, EventArgs.Empty)));
                PreviewForm preview = (PreviewForm)OpenForm(f => f is PreviewForm);
                s.WaitForLog("mode pause exposure=23", "mode test exposure=23");
                Assert.False(preview.Msg_Detect.Visible);
                // 400,300 of the 2593x1953 sensor is cell 12,9 of the 80x60 picture; 1900,1500 is 58,46.
                Assert.True(ObdaNorSession.WaitFor(() =>
                {
                    Bitmap picture = (Bitmap)preview.Invoke(new Func<Bitmap>(() => new Bitmap(preview.pictureBox1.Image)));
                    return Bright(picture, 12, 10) && Bright(picture, 58, 47) && !Bright(picture, 12, 50) && !Bright(picture, 21, 47);
                }), "the pens are not where they are in the picture");
                s.Form.Invoke(new Action(() => ((CheckBox)s.Get("RangecheckBox")).Checked = true));
                Assert.True(PreviewForm.Showflag);
                Assert.Equal(new Point(2593 / 10 / 8, 1953 / 10 / 8), PreviewForm.SourcePoint0);
                preview.Invoke(new Action(() => preview.btn_Exit.PerformClick()));
                Assert.True(ObdaNorSession.WaitFor(() => preview.IsDisposed), "the preview did not close");
                Assert.Equal(40m, (decimal)s.Form.Invoke(new Func<decimal>(() => ((NumericUpDown)s.Get("numeric_exposure")).Value)));
                Assert.Equal("mode normal exposure=40", s.LogLines().Last(l => l.StartsWith("mode")));
            }
        }

        private static bool Bright(Bitmap picture, int x, int y)
        {
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    if (picture.GetPixel(x + dx, y + dy).R == 255)
                        return true;
            return false;
        }

        [Fact]
        public void DeviceGoneDuringThePreviewShowsTheUsbError()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Form.BeginInvoke(new Action(() => s.Call("PreviewWindow_Click", null, EventArgs.Empty)));
                OpenForm(f => f is PreviewForm);
                s.Feed("unplug");
                Assert.Equal(ObdaNorSession.Text("Msg_Error"), ObdaNorSession.MessageBoxText("USB Info.", close: false));
            }
        }

        [Fact]
        public void DetectOpensTheDeviceAndResumesTracking()
        {
            using (ObdaNorSession s = new ObdaNorSession(unplugged: true))
            {
                Environment.SetEnvironmentVariable("PEN_UNPLUGGED", "0");
                s.Form.BeginInvoke(new Action(() => s.Call("PreviewWindow_Click", null, EventArgs.Empty)));
                PreviewForm preview = (PreviewForm)OpenForm(f => f is PreviewForm);
                Assert.True((bool)preview.Invoke(new Func<bool>(() => preview.Msg_Detect.Visible)));
                preview.Invoke(new Action(() => preview.Msg_Detect.PerformClick()));
                Assert.True(ObdaNorSession.WaitFor(() => preview.IsDisposed), "the preview did not close");
                Assert.True((bool)s.Get("detectFlag"));
                Assert.True((bool)s.Form.Invoke(new Func<bool>(() => ((ContextMenuStrip)s.Get("contextMenuStrip1")).Enabled)));
                s.Feed("500,400", "");
                s.WaitForLog("mode normal", "SendInput MOVE ABSOLUTE", "SendInput LEFTUP");
            }
        }

        [Fact]
        public void FlashKeepsTheCalibrationPointsAndAnErasedFlashGivesTheWholeSensor()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Set("srcX", new float[] { 0, 2592, 300, 2100 });
                s.Set("srcY", new float[] { 1952, 255, 256, 1 });
                s.Call("btn_writeFlash_Click", null, EventArgs.Empty);
                s.Set("srcX", new float[4]);
                s.Set("srcY", new float[4]);
                s.Call("readFlash");
                Assert.Equal(new float[] { 0, 2592, 300, 2100 }, (float[])s.Get("srcX"));
                Assert.Equal(new float[] { 1952, 255, 256, 1 }, (float[])s.Get("srcY"));
                File.WriteAllBytes(s.Flash, Enumerable.Repeat((byte)0xFF, 63).ToArray());
                s.Call("readFlash");
                Assert.Equal(new[] { 259.3f, 2333.7f, 259.3f, 2333.7f }, (float[])s.Get("srcX"), new Close());
                Assert.Equal(new[] { 195.3f, 195.3f, 1757.7f, 1757.7f }, (float[])s.Get("srcY"), new Close());
            }
        }

        private class Close : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 0.1; }
            public int GetHashCode(float f) { return 0; }
        }

        [Fact]
        public void PaddedOutlineGrowsOutwardForAnUpsideDownCalibration()
        {
            using (ObdaNorSession s = new ObdaNorSession())
            {
                s.Set("srcX", new float[] { 2000, 400, 2000, 400 });
                s.Set("srcY", new float[] { 1600, 1600, 400, 400 });
                s.Call("UpdateToPreviewForm");
                Assert.Equal(new Point(250, 200), PreviewForm.SourcePoint0);
                Assert.Equal(new Point(250 + 60, 200 + 45), PreviewForm.ReferenceSourcePoint0);
                Assert.Equal(new Point(50 - 60, 200 + 45), PreviewForm.ReferenceSourcePoint1);
                Assert.Equal(new Point(250 + 60, 50 - 45), PreviewForm.ReferenceSourcePoint2);
                Assert.Equal(new Point(50 - 60, 50 - 45), PreviewForm.ReferenceSourcePoint3);
                Assert.True((bool)s.Call("checkPointInArea", 2400, 1900));
                Assert.False((bool)s.Call("checkPointInArea", 2600, 1000));
            }
        }
    }
}
