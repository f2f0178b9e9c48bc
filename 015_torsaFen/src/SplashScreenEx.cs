using System;
using System.Drawing;
using System.Windows.Forms;
using DarkUI.Forms;

namespace torsaFen
{
    /// <summary>
    /// The start window: shows the splash picture while the main window is built, then shows the
    /// main window and hides itself. The main window ends the program when it closes.
    /// </summary>
    public class SplashScreenEx : Form
    {
        readonly bool startModuleManager;
        readonly string[] args;

        public SplashScreenEx(bool startModuleManager, string[] args)
        {
            this.startModuleManager = startModuleManager;
            this.args = args;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = DarkUI.Config.Colors.GreyBackground;
            BackgroundImage = Properties.Resources.GD_splash;
            BackgroundImageLayout = ImageLayout.Zoom;
            ClientSize = new Size(480, 270);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Refresh();
            MainView main;
            try
            {
                // The licence check is never skipped from here.
                main = new MainView(startModuleManager, false, args);
            }
            catch (Exception ex)
            {
                MainView.log.Error("The main window could not be built", ex);
                DarkMessageBox.ShowError("torsaFen could not start:\n\n" + ex.Message, "torsaFen");
                Close();
                return;
            }
            main.Show();
            // Windows that stay on top, such as the licence form, stay above the main window.
            foreach (Form form in Application.OpenForms)
                if (form.TopMost)
                    form.BringToFront();
            Hide();
        }
    }
}
