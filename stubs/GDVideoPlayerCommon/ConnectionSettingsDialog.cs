// Stand-in for the video player's common library, which no package registry here serves: the
// stream connection dialog, built on WinForms. The caller fills the fields and handles the buttons.
using System.Drawing;
using System.Windows.Forms;

namespace GDVideoPlayerCommon
{
    public class ConnectionSettingsDialog : Form
    {
        public TextBox TB_Host;
        public TextBox TB_AESKey;
        public CheckBox CHB_UseEncryption;
        public Button BTN_Apply;
        public Button BTN_Cancel;

        public ConnectionSettingsDialog()
        {
            Text = "Video connection settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 130);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            TB_Host = new TextBox { Dock = DockStyle.Fill };
            TB_AESKey = new TextBox { Dock = DockStyle.Fill };
            CHB_UseEncryption = new CheckBox { Text = "Use AES encryption", AutoSize = true };
            BTN_Apply = new Button { Text = "Apply", AutoSize = true };
            BTN_Cancel = new Button { Text = "Cancel", AutoSize = true };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(BTN_Cancel);
            buttons.Controls.Add(BTN_Apply);

            layout.Controls.Add(new Label { Text = "Stream URI:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(TB_Host, 1, 0);
            layout.Controls.Add(CHB_UseEncryption, 1, 1);
            layout.Controls.Add(new Label { Text = "AES key:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 2);
            layout.Controls.Add(TB_AESKey, 1, 2);
            layout.Controls.Add(buttons, 1, 3);
            Controls.Add(layout);

            AcceptButton = BTN_Apply;
            CancelButton = BTN_Cancel;
        }
    }
}
