/*
 * Builds a small fixed-size dialog that shows the application's product name and version, with a
 * single OK button that closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sombrero.Gui
{
    /// <summary>
    /// Zeigt Programmname und Version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Label lblProduct    = new Label();
            lblProduct.Text     = Application.ProductName + " " + Application.ProductVersion;
            lblProduct.Location = new Point(12, 15);
            lblProduct.AutoSize = true;
            Button btnOk        = new Button();
            btnOk.Text          = "OK";
            // Setting DialogResult lets the button close a modal dialog by itself, so ShowDialog
            // returns OK without any click handler.
            btnOk.DialogResult  = DialogResult.OK;
            btnOk.Location      = new Point(105, 50);
            Controls.Add(lblProduct);
            Controls.Add(btnOk);
            // Pressing Enter triggers the OK button as well.
            AcceptButton        = btnOk;
            Text                = "Info";
            FormBorderStyle     = FormBorderStyle.FixedDialog;
            MaximizeBox         = false;
            MinimizeBox         = false;
            ShowInTaskbar       = false;
            StartPosition       = FormStartPosition.CenterParent;
            ClientSize          = new Size(285, 85);
        }
    }
}
