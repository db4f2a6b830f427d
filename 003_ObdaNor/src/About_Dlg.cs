/*
 * Builds a fixed-size About dialog in code: three labels and an OK button whose texts, and the
 * window title, come from the resource table that LightPenForm.LangTable returns. The OK button
 * carries DialogResult.OK and is the AcceptButton, so clicking it or pressing Enter closes a
 * modally shown dialog with that result.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace ObdaNor
{
    /// <summary>
    /// The About box: company, software name and version from the user's language table.
    /// </summary>
    public class About_Dlg : Form
    {
        public Button btn_OK;
        private Label Label_Company;
        private Label Label_SoftwareName;
        private Label Label_Version;

        public About_Dlg()
        {
            // GetString returns null for a key missing from the table, and the matching control
            // then shows no text.
            ResourceManager r = LightPenForm.LangTable();
            Label_Company = new Label { AutoSize = true, Location = new Point(20, 20), Text = r.GetString("Label_Company") };
            Label_SoftwareName = new Label { AutoSize = true, Location = new Point(20, 45), Text = r.GetString("Label_SoftwareName") };
            Label_Version = new Label { AutoSize = true, Location = new Point(20, 70), Text = r.GetString("Label_Version") };
            btn_OK = new Button { Location = new Point(120, 105), Size = new Size(80, 25), Text = r.GetString("btnOK"), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { Label_Company, Label_SoftwareName, Label_Version, btn_OK });
            AcceptButton = btn_OK;
            ClientSize = new Size(320, 145);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = r.GetString("Menu_About");
        }
    }
}
