/*
 * A row control for one plugin DLL: it shows the DLL's version metadata and lets the user toggle
 * whether that DLL is switched off. The constructor fills the labels from the file's version info,
 * wires the button and calls ShowState. Each click flips the switched-off flag in PluginLoader,
 * redraws the state text and button, then raises Switched so the hosting list can react.
 */
using FenvaRa;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace torsaFen.ModuleManager
{
    public partial class ModuleControlUI : UserControl
    {
        /// <summary>
        /// File name without extension; it is the key passed to PluginLoader and looked up in its
        /// start-time and loaded name lists.
        /// </summary>
        public readonly string DllName;

        public ModuleControlUI(string dllFile)
        {
            InitializeComponent();
            DllName = Path.GetFileNameWithoutExtension(dllFile);
            var info = FileVersionInfo.GetVersionInfo(dllFile);
            // Falls back to DllName when the file has no description or only whitespace; Title
            // returns this text and the manager sorts rows by it.
            LBL_Title.Text = string.IsNullOrWhiteSpace(info.FileDescription) ? DllName : info.FileDescription;
            LBL_CompanyName.Text = info.CompanyName;
            LBL_Description.Text = info.Comments;
            LBL_FileName.Text = Path.Combine("Extensions", "Plugins", Path.GetFileName(dllFile));
            LBL_Version.Text = "Version: " + info.FileVersion;
            BTN_Switch.Click += BTN_Switch_Click;
            ShowState();
        }

        public string Title { get { return LBL_Title.Text; } }

        public event EventHandler Switched;

        private void BTN_Switch_Click(object sender, EventArgs e)
        {
            // Reads the current flag and writes its negation, so each click alternates between off
            // and on.
            PluginLoader.SetSwitchedOff(DllName, !PluginLoader.IsSwitchedOff(DllName));
            ShowState();
            Switched?.Invoke(this, EventArgs.Empty);
        }

        // Что сейчас происходит с модулем - по выбору пользователя и по фактической загрузке.
        private void ShowState()
        {
            bool off = PluginLoader.IsSwitchedOff(DllName);
            bool switchedAtStart = PluginLoader.SwitchedOffAtStartDllNames.Contains(DllName);
            bool loaded = PluginLoader.LoadedDllNames.Contains(DllName);
            // Combines the current choice, the choice at start and actual loading: for example,
            // off now but not off at start gives "Off after the restart", while on now, on at
            // start and not loaded gives the log message.
            if (off)
                LBL_State.Text = switchedAtStart ? "Off" : "Off after the restart of torsaFen";
            else if (switchedAtStart)
                LBL_State.Text = "On after the restart of torsaFen";
            else
                LBL_State.Text = loaded ? "On" : "On, but not loaded (the reason is in the torsaFen log)";
            BTN_Switch.Text = off ? "Switch on" : "Switch off";
            BTN_Switch.BackColor = off ? Color.Green : Color.Maroon;
        }
    }
}
