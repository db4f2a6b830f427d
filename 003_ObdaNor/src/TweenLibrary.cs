using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// Moves a control to a new location over a number of timer steps, with easing.
    /// </summary>
    public class TweenLibrary
    {
        private Timer timer;

        public void startTweenEvent(Control target, int x, int y, string easing, int steps)
        {
            if (timer != null)
                timer.Dispose();
            Point start = target.Location;
            int step = 0;
            timer = new Timer();
            timer.Interval = 10;
            timer.Tick += delegate
            {
                step++;
                double t = Ease(easing, Math.Min(1.0, (double)step / steps));
                target.Location = new Point(start.X + (int)Math.Round((x - start.X) * t), start.Y + (int)Math.Round((y - start.Y) * t));
                if (step >= steps)
                    timer.Stop();
            };
            timer.Start();
        }

        private static double Ease(string easing, double t)
        {
            if (easing == "easeoutexpo")
                return t >= 1.0 ? 1.0 : 1 - Math.Pow(2, -10 * t);
            return t;
        }
    }
}
