namespace ObdaNor
{
    partial class LightPenForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Calibration = new System.Windows.Forms.ToolStripMenuItem();
            this.PreviewWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettingMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSettingMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.StartUp = new System.Windows.Forms.ToolStripMenuItem();
            this.ExecuteLightPenIII = new System.Windows.Forms.ToolStripMenuItem();
            this.About = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.listBox2 = new System.Windows.Forms.ListBox();
            this.numeric_exposure = new System.Windows.Forms.NumericUpDown();
            this.DeviceType_List = new System.Windows.Forms.ComboBox();
            this.RangecheckBox = new System.Windows.Forms.CheckBox();
            this.XP_RKey_timer = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_exposure)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = new System.Drawing.Icon(this.GetType(), "Connect.ico");
            this.notifyIcon1.Text = "ObdaNor";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Calibration,
            this.PreviewWindow,
            this.toolStripSettingMenuItem,
            this.StartUp,
            this.ExecuteLightPenIII,
            this.About,
            this.Exit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.MouseLeave += new System.EventHandler(this.contextMenuStrip1_MouseLeave);
            // 
            // Calibration
            // 
            this.Calibration.Name = "Calibration";
            this.Calibration.Text = "Calibration";
            this.Calibration.Click += new System.EventHandler(this.Calibration_Click);
            // 
            // PreviewWindow
            // 
            this.PreviewWindow.Name = "PreviewWindow";
            this.PreviewWindow.Text = "Preview";
            this.PreviewWindow.Click += new System.EventHandler(this.PreviewWindow_Click);
            // 
            // toolStripSettingMenuItem
            // 
            this.toolStripSettingMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSettingMenuItem1,
            this.toolStripSettingMenuItem2});
            this.toolStripSettingMenuItem.Name = "toolStripSettingMenuItem";
            this.toolStripSettingMenuItem.Text = "Settings";
            // 
            // toolStripSettingMenuItem1
            // 
            this.toolStripSettingMenuItem1.Checked = true;
            this.toolStripSettingMenuItem1.Name = "toolStripSettingMenuItem1";
            this.toolStripSettingMenuItem1.Text = "Mouse";
            this.toolStripSettingMenuItem1.Click += new System.EventHandler(this.toolStripSettingMenuItem1_Click);
            // 
            // toolStripSettingMenuItem2
            // 
            this.toolStripSettingMenuItem2.Name = "toolStripSettingMenuItem2";
            this.toolStripSettingMenuItem2.Text = "Touch";
            this.toolStripSettingMenuItem2.Click += new System.EventHandler(this.toolStripSettingMenuItem2_Click);
            // 
            // StartUp
            // 
            this.StartUp.CheckOnClick = true;
            this.StartUp.Name = "StartUp";
            this.StartUp.Text = "Start with Windows";
            this.StartUp.Click += new System.EventHandler(this.StartUp_Click);
            // 
            // ExecuteLightPenIII
            // 
            this.ExecuteLightPenIII.Name = "ExecuteLightPenIII";
            this.ExecuteLightPenIII.Text = "LightPenIII";
            this.ExecuteLightPenIII.Click += new System.EventHandler(this.ExecuteLightPenIII_Click);
            // 
            // About
            // 
            this.About.Name = "About";
            this.About.Text = "About";
            this.About.Click += new System.EventHandler(this.About_Click);
            // 
            // Exit
            // 
            this.Exit.Name = "Exit";
            this.Exit.Text = "Exit";
            this.Exit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // listBox2
            // 
            this.listBox2.Location = new System.Drawing.Point(12, 12);
            this.listBox2.Name = "listBox2";
            this.listBox2.Size = new System.Drawing.Size(260, 160);
            // 
            // numeric_exposure
            // 
            this.numeric_exposure.Location = new System.Drawing.Point(12, 180);
            this.numeric_exposure.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numeric_exposure.Name = "numeric_exposure";
            this.numeric_exposure.Size = new System.Drawing.Size(80, 20);
            this.numeric_exposure.Value = new decimal(new int[] { 40, 0, 0, 0 });
            // 
            // DeviceType_List
            // 
            this.DeviceType_List.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DeviceType_List.Items.AddRange(new object[] { "IR Light Pen" });
            this.DeviceType_List.Location = new System.Drawing.Point(100, 180);
            this.DeviceType_List.Name = "DeviceType_List";
            this.DeviceType_List.Size = new System.Drawing.Size(172, 20);
            // 
            // RangecheckBox
            // 
            this.RangecheckBox.AutoSize = true;
            this.RangecheckBox.Location = new System.Drawing.Point(12, 208);
            this.RangecheckBox.Name = "RangecheckBox";
            this.RangecheckBox.Text = "Range";
            this.RangecheckBox.CheckedChanged += new System.EventHandler(this.RangecheckBox_CheckedChanged);
            // 
            // XP_RKey_timer
            // 
            this.XP_RKey_timer.Interval = 1000;
            this.XP_RKey_timer.Tick += new System.EventHandler(this.XP_RKey_timer_Tick);
            // 
            // LightPenForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 236);
            this.Controls.Add(this.listBox2);
            this.Controls.Add(this.numeric_exposure);
            this.Controls.Add(this.DeviceType_List);
            this.Controls.Add(this.RangecheckBox);
            this.Name = "LightPenForm";
            this.ShowInTaskbar = false;
            this.Text = "ObdaNor";
            this.contextMenuStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numeric_exposure)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem Calibration;
        private System.Windows.Forms.ToolStripMenuItem PreviewWindow;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripSettingMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem StartUp;
        private System.Windows.Forms.ToolStripMenuItem ExecuteLightPenIII;
        private System.Windows.Forms.ToolStripMenuItem About;
        private System.Windows.Forms.ToolStripMenuItem Exit;
        private System.Windows.Forms.ListBox listBox2;
        private System.Windows.Forms.NumericUpDown numeric_exposure;
        private System.Windows.Forms.ComboBox DeviceType_List;
        private System.Windows.Forms.CheckBox RangecheckBox;
        private System.Windows.Forms.Timer XP_RKey_timer;
    }
}
