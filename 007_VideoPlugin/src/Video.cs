/*
 * Adds a video panel to the main window, but only once the host's dock map holds a control named
 * MainMap. RunOnStart finds the map and creates the VideoUIControl. It places the control at the
 * front of the main window and restores its visible, maximized and dock-location state from stored
 * settings. RunOnClose writes the same three values back under the same keys and saves them. Run
 * flips the panel's visibility, and RunOnStart must finish first because it sets the flag Run
 * checks.
 */
using DarkUI.Docking;
using torsaFen;
using torsaFen.Forms.Docking;
using FenvaRa;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System.Drawing;
using System.Windows.Forms;

namespace VideoPlugin
{
    public class Video : IPlugin
    {
        /// <summary>
        /// Set by FindAndAssignControls, and only when the first MainMap match really is a
        /// GMapControl.
        /// </summary>
        private GMapControl mapControl;
        private VideoUIControl videoUIControl;
        /// <summary>
        /// Stays false unless RunOnStart creates the control and it reports itself visible. Run
        /// refuses to do anything while this is false.
        /// </summary>
        private bool isInitialized = false;

        public DarkToolWindow pluginUI
        {
            get;
            set;
        }
        public string Name
        {
            get
            {
                return "Video Player";
            }
        }
        public string InsertAfter
        {
            get
            {
                return "TS_Help";
            }
        }

        public string MenuPath
        {
            get
            {
                return "Video/Video Player";
            }
        }
        public string gcsVersion
        {
            get
            {
                return "1.5.0.x";
            }
        }
        public bool isWidget
        {
            get
            {
                return false;
            }
        }
        public bool isLicenseValidated { get; set; }
        public object Icon { get; } = Properties.Resources.cam;

        /// <summary>
        /// Each call toggles visibility. The stream is started only on the call that makes the
        /// panel visible.
        /// </summary>
        public void Run()
        {
            if (isInitialized != true)
            {
                MessageBox.Show("Necessary Gstreamer libraries are missing. Please install gstreamer runtime.", "Video Player plugin");
                return;
            }
            videoUIControl.Visible = !videoUIControl.Visible;
            if(videoUIControl.Visible)
            {
                videoUIControl.videoControl.StartStream(videoUIControl.CurrentSetting);
            }
        }

        public void RunOnClose()
        {
            // Each setting is written in its own try, so one failing write does not stop the
            // others. If RunOnStart returned early, videoUIControl is null, and the exception this
            // throws is swallowed here.
            try
            {
                Utilities.Settings.Instance["VideoPluginVisible"] = videoUIControl.Visible.ToString();
            }
            catch { }

            try
            {
                Utilities.Settings.Instance["VidePluginIsMaximized"] = videoUIControl.isMaximized.ToString();
            }
            catch { }

            try
            {
                Utilities.Settings.Instance["VidePluginDockLocation"] = videoUIControl.DockLocation.ToString();
            }
            catch { }

            // Save sits outside any try, so a failure here reaches the caller.
            Utilities.Settings.Instance.Save();
        }
        public void RunOnStart()
        {
            pluginUI = null;

            // Stops before any control is created when there is no dock map or no MainMap child.
            // videoUIControl then stays null and Run will show the missing-library message.
            if (FindAndAssignControls() == false)
                return;
           
            if (torsaFen.MainView._dockMap != null)
            {
                videoUIControl = new VideoUIControl();
                // The new control's own Visible value right after construction becomes the
                // readiness flag.
                isInitialized = videoUIControl.Visible;

                videoUIControl.MinimizeDock();
                MainView.GetInstance().Controls.Add(videoUIControl);
                // Index 0 puts the control at the top of the main window's z-order, above the
                // controls already there.
                MainView.GetInstance().Controls.SetChildIndex(videoUIControl, 0);

                if (Utilities.Settings.Instance["VideoPluginVisible"] != null)
                {
                    // bool.Parse accepts the "True"/"False" text that RunOnClose writes with
                    // ToString. Any other stored text throws here.
                    bool visible = bool.Parse(Utilities.Settings.Instance["VideoPluginVisible"]);
                    if (isInitialized == true)
                    {
                        videoUIControl.Visible = visible;

                    }

                }

                if (Utilities.Settings.Instance["VidePluginIsMaximized"] != null)
                {
                    // Maximizing is restored even when isInitialized is false; only visibility is
                    // guarded.
                    bool isMaximized = bool.Parse(Utilities.Settings.Instance["VidePluginIsMaximized"]);
                    if (isMaximized == true)
                    {
                        videoUIControl.MaximizeDock();
                    }
                }

                // When no location is stored, the empty string is assigned instead.
                if (Utilities.Settings.Instance["VidePluginDockLocation"] != null)
                {
                    videoUIControl.DockLocation = Utilities.Settings.Instance["VidePluginDockLocation"];
                }
                else
                    videoUIControl.DockLocation = "";

                
            }
        }


        /// <summary>
        /// Swaps the two controls' z-order positions inside the dock map. Example: with [A, x, y,
        /// B], moving A to 3 gives [x, y, B, A]. Moving B to 0 then gives [B, x, y, A].
        /// </summary>
        private void SwapControlsOrder(Control A, Control B)
        {
            // Find the indices of the controls
            int indexA = MainView._dockMap.Controls.IndexOf(A);
            int indexB = MainView._dockMap.Controls.IndexOf(B);

            // Swap the positions of the controls
            MainView._dockMap.Controls.SetChildIndex(A, indexB);
            MainView._dockMap.Controls.SetChildIndex(B, indexA);

        }
        private bool FindAndAssignControls()
        {
            DockMap dockMap = MainView._dockMap;

            if (dockMap == null)
                return false;

            // Passing false searches only the dock map's direct children, not nested controls.
            Control[] ctrls = dockMap.Controls.Find("MainMap", false);
            if (ctrls.Length < 1)
            {
                // nothing found
                return false;
            }

            // Returns true whenever some control is named MainMap, even if it is not a GMapControl
            // and mapControl stays unassigned.
            if (ctrls[0] is GMapControl)
                mapControl = ctrls[0] as GMapControl;

            return true;
        }
    }
}
