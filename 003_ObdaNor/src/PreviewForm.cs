/*
 * Shows a small, fixed, always-on-top tool window with a picture box, two buttons and a rich text
 * box, with its texts localized at construction. The constructor builds the controls, hides the
 * control box and then loads the button and warning texts from a per-language resource set picked
 * from the current culture, falling back to English. Every paint of the picture box draws a red
 * frame centred at 55% of the box's size. When the static Showflag is true, it also draws two
 * four-point outlines from static point sets. These points and the flag live in a nested static
 * holder, so all instances of the form share them. Setting them does not repaint anything by
 * itself; they take effect on the picture box's next paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObdaNor
{
    public class PreviewForm : Form
    {
        /// <summary>
        /// Container for designer-managed components; Dispose releases it only when it is non-null,
        /// before the base form is disposed.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public System.Windows.Forms.Button btn_Exit;
        public System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.Button Msg_Detect;
        public System.Windows.Forms.RichTextBox richTextBox_Warrning;
        private System.Globalization.CultureInfo culture;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code Block
        /// <summary>
        /// Creates and places the four controls and sets the window style, and wires the picture
        /// box Paint and form Load handlers. SuspendLayout/ResumeLayout and BeginInit/EndInit
        /// bracket the setup so layout and picture box initialisation run once, after all
        /// properties are set. The button texts are left empty here and filled in later by
        /// adjustCulture.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_Exit = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.Msg_Detect = new System.Windows.Forms.Button();
            this.richTextBox_Warrning = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Exit
            // 
            this.btn_Exit.AutoSize = true;
            this.btn_Exit.Location = new System.Drawing.Point(269, 341);
            this.btn_Exit.Name = "btn_Exit";
            this.btn_Exit.Size = new System.Drawing.Size(75, 23);
            this.btn_Exit.TabIndex = 0;
            this.btn_Exit.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(332, 243);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // Msg_Detect
            // 
            this.Msg_Detect.AutoSize = true;
            this.Msg_Detect.Location = new System.Drawing.Point(12, 342);
            this.Msg_Detect.Name = "Msg_Detect";
            this.Msg_Detect.Size = new System.Drawing.Size(75, 23);
            this.Msg_Detect.TabIndex = 2;
            this.Msg_Detect.UseVisualStyleBackColor = true;
            // 
            // richTextBox_Warrning
            // 
            this.richTextBox_Warrning.AutoWordSelection = true;
            this.richTextBox_Warrning.Location = new System.Drawing.Point(12, 265);
            this.richTextBox_Warrning.Name = "richTextBox_Warrning";
            this.richTextBox_Warrning.Size = new System.Drawing.Size(332, 71);
            this.richTextBox_Warrning.TabIndex = 6;
            this.richTextBox_Warrning.Text = "";
            // 
            // PreviewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(356, 379);
            this.Controls.Add(this.richTextBox_Warrning);
            this.Controls.Add(this.Msg_Detect);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btn_Exit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PreviewForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.PreviewForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Static storage behind the public static properties below; there is one copy per type,
        /// not per form. Points start at (0,0) and Showflag starts false, so nothing extra is drawn
        /// until a caller sets the flag.
        /// </summary>
        private class Global
        {
            public static Point ReferenceSourcePoint0 = new Point();
            public static Point ReferenceSourcePoint1 = new Point();
            public static Point ReferenceSourcePoint2 = new Point();
            public static Point ReferenceSourcePoint3 = new Point();
            public static Point SourcePoint0 = new Point();
            public static Point SourcePoint1 = new Point();
            public static Point SourcePoint2 = new Point();
            public static Point SourcePoint3 = new Point();
            public static bool Showflag = false;
        }

        public static Point ReferenceSourcePoint0
        {
            get { return Global.ReferenceSourcePoint0; }
            set { Global.ReferenceSourcePoint0 = value; }
        }

        public static Point ReferenceSourcePoint1
        {
            get { return Global.ReferenceSourcePoint1; }
            set { Global.ReferenceSourcePoint1 = value; }
        }

        public static Point ReferenceSourcePoint2
        {
            get { return Global.ReferenceSourcePoint2; }
            set { Global.ReferenceSourcePoint2 = value; }
        }

        public static Point ReferenceSourcePoint3
        {
            get { return Global.ReferenceSourcePoint3; }
            set { Global.ReferenceSourcePoint3 = value; }
        }

        /// <summary>
        /// Gates whether pictureBox1_Paint draws the two point outlines on top of the red frame.
        /// </summary>
        public static bool Showflag
        {
            get { return Global.Showflag; }
            set { Global.Showflag = value; }
        }

        public static Point SourcePoint0
        {
            get { return Global.SourcePoint0; }
            set { Global.SourcePoint0 = value; }
        }

        public static Point SourcePoint1
        {
            get { return Global.SourcePoint1; }
            set { Global.SourcePoint1 = value; }
        }

        public static Point SourcePoint2
        {
            get { return Global.SourcePoint2; }
            set { Global.SourcePoint2 = value; }
        }

        public static Point SourcePoint3
        {
            get { return Global.SourcePoint3; }
            set { Global.SourcePoint3 = value; }
        }

        /// <summary>
        /// InitializeComponent must run first, because adjustCulture writes Text on controls that
        /// only exist after it.
        /// </summary>
        public PreviewForm()
        {
            InitializeComponent();
            this.ControlBox = false;
            this.culture = System.Globalization.CultureInfo.CurrentCulture;
            this.adjustCulture();
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PreviewForm_FormClosed);
        }

        /// <summary>
        /// Picks a resource base name from the first two letters of the current culture name, then
        /// loads three strings into the controls. For example, "zh-HK" has prefix "zh" but is not
        /// "zh-CN", so it uses zh-TW. "fr-CA" maps to fr, and any unlisted prefix such as "fi"
        /// falls to the English default.
        /// </summary>
        private void adjustCulture()
        {
            // Every branch of the switch below overwrites this value; only the zh-CN case ends up
            // with a full culture name again.
            string sResManager = "ObdaNor.Res.LangStr." + System.Globalization.CultureInfo.CurrentCulture.Name;
            string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2);

            switch (cultureName)
            {
                case "zh":
                    if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-CN")
                    {
                        sResManager = "ObdaNor.Res.LangStr." + System.Globalization.CultureInfo.CurrentCulture.Name;
                    }
                    else
                    {
                        sResManager = "ObdaNor.Res.LangStr.zh-TW";
                    }
                    break;
                case "en":
                    sResManager = "ObdaNor.Res.LangStr.en";
                    break;
                case "ja":
                    sResManager = "ObdaNor.Res.LangStr.ja";
                    break;
                case "fr":
                    sResManager = "ObdaNor.Res.LangStr.fr";
                    break;
                case "de":
                    sResManager = "ObdaNor.Res.LangStr.de";
                    break;
                case "es":
                    sResManager = "ObdaNor.Res.LangStr.es";
                    break;
                case "it":
                    sResManager = "ObdaNor.Res.LangStr.it";
                    break;
                case "ar":
                    sResManager = "ObdaNor.Res.LangStr.ar";
                    break;
                case "ko":
                    sResManager = "ObdaNor.Res.LangStr.ko";
                    break;
                case "pt":
                    sResManager = "ObdaNor.Res.LangStr.pt";
                    break;
                case "ru":
                    sResManager = "ObdaNor.Res.LangStr.ru";
                    break;
                case "th":
                    sResManager = "ObdaNor.Res.LangStr.th";
                    break;
                case "nl":
                    sResManager = "ObdaNor.Res.LangStr.nl";
                    break;
                case "sv":
                    sResManager = "ObdaNor.Res.LangStr.sv";
                    break;
                case "pl":
                    sResManager = "ObdaNor.Res.LangStr.pl";
                    break;
                case "uk":
                    sResManager = "ObdaNor.Res.LangStr.uk";
                    break;
                case "vi":
                    sResManager = "ObdaNor.Res.LangStr.vi";
                    break;
                default:
                    sResManager = "ObdaNor.Res.LangStr.en";
                    break;
            }

            // Resources are looked up in the assembly that holds LightPenForm, under the chosen
            // base name.
            System.Resources.ResourceManager r = new System.Resources.ResourceManager(sResManager, typeof(LightPenForm).Assembly);
            // GetString returns null for a missing key, so the following ToString throws, and a
            // missing resource set also throws. Either way control jumps to the catch, which
            // reloads all three texts from English, so the form never shows a mix of languages. An
            // exception during the English retry is not caught here and leaves the constructor.
            try
            {
                this.Msg_Detect.Text=r.GetString("Msg_Detect").ToString();
                btn_Exit.Text = r.GetString("btnExit").ToString();
                this.richTextBox_Warrning.Text = r.GetString("Msg_NG").ToString();
            }
            catch
            {
                r = new System.Resources.ResourceManager("ObdaNor.Res.LangStr.en", typeof(LightPenForm).Assembly);        
                this.Msg_Detect.Text = r.GetString("Msg_Detect").ToString();
                btn_Exit.Text = r.GetString("btnExit").ToString();
                this.richTextBox_Warrning.Text = r.GetString("Msg_NG").ToString();
            }
        }
        private void PreviewForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
        private void PreviewForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// New pens are made on each paint and disposed at the end, so none are kept between
        /// paints.
        /// </summary>
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            Pen animationPen = new Pen(Brushes.Red, 1);
            Pen Showp = new Pen(Brushes.Purple, 1);
            Pen ShowRp = new Pen(Brushes.Yellow, 1);

            // Worked example for the designer size 332x243: 332*0.55 = 182.6 and (int)(332-182.6)
            // = 149, /2 gives a left edge of 74 and a right edge of 74+182 = 256. For height,
            // 243*0.55 = 133.65 and (int)109.35 = 109, /2 gives a top of 54 and a bottom of 54+133
            // = 187. The int cast applies before the division by 2, so the division is integer
            // division.
            float fullscreenRatio = 0.55f; //全屏框示大小比

            // The four lines draw the frame's top, right, bottom and left edges in turn. Each
            // corner is recomputed from the live picture box size, so the frame follows any
            // resize.
            e.Graphics.DrawLine(animationPen, new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2, (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2), new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2 + (int)(this.pictureBox1.Width * fullscreenRatio), (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2));
            e.Graphics.DrawLine(animationPen, new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2 + (int)(this.pictureBox1.Width * fullscreenRatio), (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2), new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2 + (int)(this.pictureBox1.Width * fullscreenRatio), (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2 + (int)(this.pictureBox1.Height * fullscreenRatio)));
            e.Graphics.DrawLine(animationPen, new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2 + (int)(this.pictureBox1.Width * fullscreenRatio), (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2 + (int)(this.pictureBox1.Height * fullscreenRatio)), new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2, (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2 + (int)(this.pictureBox1.Height * fullscreenRatio)));
            e.Graphics.DrawLine(animationPen, new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2, (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2 + (int)(this.pictureBox1.Height * fullscreenRatio)), new Point((int)(this.pictureBox1.Width - this.pictureBox1.Width * fullscreenRatio) / 2, (int)(this.pictureBox1.Height - this.pictureBox1.Height * fullscreenRatio) / 2));

            // The edge order 0→1→3→2→0 puts point 3 diagonal to point 0 and point 2 diagonal to
            // point 1. Points given in that layout draw a non-crossing outline. Coordinates are
            // used directly as picture box pixels, without scaling.
            if (Showflag)
            {
                e.Graphics.DrawLine(Showp, SourcePoint0, SourcePoint1);
                e.Graphics.DrawLine(Showp, SourcePoint1, SourcePoint3);
                e.Graphics.DrawLine(Showp, SourcePoint3, SourcePoint2);
                e.Graphics.DrawLine(Showp, SourcePoint2, SourcePoint0);

                // The reference outline is drawn after the source outline, so yellow covers purple
                // where the two overlap.
                e.Graphics.DrawLine(ShowRp, ReferenceSourcePoint0, ReferenceSourcePoint1);
                e.Graphics.DrawLine(ShowRp,  ReferenceSourcePoint1, ReferenceSourcePoint3);
                e.Graphics.DrawLine(ShowRp, ReferenceSourcePoint3, ReferenceSourcePoint2);
                e.Graphics.DrawLine(ShowRp, ReferenceSourcePoint2, ReferenceSourcePoint0);
            }
            animationPen.Dispose();
            Showp.Dispose();
            ShowRp.Dispose();
        }

    }
}
