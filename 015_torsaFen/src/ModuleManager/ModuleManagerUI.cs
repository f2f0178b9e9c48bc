/*
 * A document listing every DLL in the user plugins folder as a ModuleControlUI row, sorted by
 * title, with Close and restart buttons. The constructor hooks events, builds the list, then sizes
 * the panel so existing rows get the current width. Later resizes repeat that sizing, and any
 * row's Switched event reveals the restart button.
 */
using FenvaRa;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace torsaFen.ModuleManager
{
    public partial class ModuleManagerUI : DarkUI.Docking.DarkDocument
    {
        /// <summary>
        /// Stays Abort unless the Close button sets Cancel.
        /// </summary>
        public DialogResult Result = DialogResult.Abort;

        public ModuleManagerUI()
        {
            InitializeComponent();
            HookEvents();
            BuildExtensionsList();
            ResizePanel();
        }

        private void HookEvents()
        {
            BTN_Close.Click += (sender, e) =>
            {
                Result = DialogResult.Cancel;
                Close();
            };

            // Выключение модуля вступает в силу со следующего запуска - это и дается понять сразу.
            BTN_Restart.Click += (sender, e) => MainView.GetInstance().RestartApp();
            Resize += (sender, e) => ResizePanel();
        }

        private void ResizePanel()
        {
            // Undocking lets the manual position and size below take effect.
            PanelMain.Dock = DockStyle.None;
            PanelMain.Left = TopMenuPanel.Left;
            PanelMain.Width = TopMenuPanel.Width;
            PanelMain.Top = TopMenuPanel.Height + 20;
            // With the designer sizes this is 512 − 31 − 10 − 10 − 10 − 41 − 10 = 400 pixels: the
            // container minus the bottom panel, its padding, the top panel and two 10-pixel gaps.
            PanelMain.Height = MainContainer.Height - PanelBottom.Height - MainContainer.Padding.Top - MainContainer.Padding.Bottom - 10 - TopMenuPanel.Height - 10;
            foreach (Object c in PanelMain.Controls)
            {
                // Rows keep the same 35-pixel margin used when they are created.
                if (c as ModuleControlUI != null)
                    (c as ModuleControlUI).Width = PanelMain.Width - 35;
            }
        }

        private void BuildExtensionsList()
        {
            PanelMain.Controls.Clear();
            String path = Path.Combine(Settings.GetUserPluginsDirectory(),"Plugins");
            if (!Directory.Exists(path))
            {
                // The explanation text is replaced and the list stays empty.
                LBL_Explanation.Text = "torsaFen has no extensions: there is no folder " + path + ".";
                return;
            }
            // Rows are sorted by Title, which falls back to the DLL name when a file has no
            // description.
            foreach (var moduleUI in Directory.GetFiles(path, "*.dll")
                                              .Select(dllFile => new ModuleControlUI(dllFile)
                                              {
                                                  Dock = DockStyle.Top,
                                                  Width = PanelMain.Width - 35,
                                                  Height = 130,
                                              })
                                              .OrderBy(row => row.Title).ToList())
            {
                // The button stays visible even if the user switches the module back.
                moduleUI.Switched += (s, e) => BTN_Restart.Visible = true;
                PanelMain.Controls.Add(moduleUI);
            }
            PanelMain.Controls.Add(new Panel() { BorderStyle = BorderStyle.None, Dock = DockStyle.Top, Width = PanelMain.Width - 35, Height = 2 });
        }
    }
}
