/*
 * Shows a small, always-on-top tool window holding Label_Warning and closes it at the first timer1
 * tick. The timer starts in the Shown handler, so the delay counts from when the window appears.
 * Both fields are public, so callers set the text and timer1's Interval; if they don't, the
 * Windows Forms default applies.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// A short notice that closes itself when timer1 ticks.
    /// </summary>
    public class DetectInterfereForm : Form
    {
        public Timer timer1;
        public Label Label_Warning;

        public DetectInterfereForm()
        {
            timer1 = new Timer();
            timer1.Tick += timer1_Tick;
            Label_Warning = new Label { AutoSize = false, Size = new Size(180, 50) };
            Controls.Add(Label_Warning);
            ClientSize = new Size(200, 100);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Shown += delegate { timer1.Start(); };
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            Close();
        }
    }
}
