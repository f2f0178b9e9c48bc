// Stand-in for the video player's common library, which no package registry here serves: a small
// notice window, built on WinForms. The caller sets label1's text and shows it modeless.
using System.Drawing;
using System.Windows.Forms;

namespace GDVideoPlayerCommon
{
    public class ImportantMessage : Form
    {
        public Label label1;

        public ImportantMessage()
        {
            Text = "Video Player";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 120);

            label1 = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(FontFamily.GenericSansSerif, 11F, FontStyle.Bold)
            };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, Height = 30 };
            ok.Click += (s, e) => Close();
            Controls.Add(label1);
            Controls.Add(ok);
        }
    }
}
