/*
 * Adds a toolbar button that toggles a radio-link coverage overlay on the mission map. RunOnStart
 * places the button, adds the overlay and subscribes to the map's flight-route event. A click
 * flips MainView.isRadioLinkShow and regenerates the route. The route handler clears the overlay
 * and, while the flag is set, traces the plain mission and adds one link marker.
 */
using DarkUI.Forms;
using FenvaRa;
using torsaFen;
using GMap.NET.WindowsForms;
using RadioLinkCoveragePlugin.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Utilities;

namespace RadioLinkCoveragePlugin
{
    public class RadioLinkCoverage : IPlugin

    {
        public RadioLinkCoverage()
        {
        }
        /// <summary>
        /// Registered with the map control once, then cleared and refilled on every flight-route
        /// event.
        /// </summary>
        public GMapOverlay infooverlay = new GMapOverlay("infooverlay");
        public DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        public bool isWidget
        {
            get { return false; }
        }

        public string Name => "Radiolink Coverage Overlay";

        public string InsertAfter => "";

        public string MenuPath => "";

        public string gcsVersion => "1.5.0.x";

        public bool isLicenseValidated { get; set; }

        public void Run()
        {
            
        }

        public void RunOnClose()
        {
           
        }

        public void RunOnStart()
        {
            MainView mainView=MainView.GetInstance();
            ToolStripButton tsButton = new ToolStripButton()
            {
                Alignment = System.Windows.Forms.ToolStripItemAlignment.Right,
                DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image,
                Name = "BTN_RadioLink",
                ToolTipText = "Show radio link coverage",
                Text = "Show Radiolink coverage",
                Size = new System.Drawing.Size(29, 29),
                Margin = new System.Windows.Forms.Padding(7, 1, 0, 2),
                Image = Resources.radioLink,
                ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None,
                ImageTransparentColor = System.Drawing.Color.Magenta
            };

            // Add RF Overlay to Top Menu
            int wIndex = -1;
            // The button goes just before the item named MissionWarning. If no such item exists,
            // it is appended at the end.
            for (int i = 0; i < mainView.TopMenuToolStrip.Items.Count; i++)
            {
                if (mainView.TopMenuToolStrip.Items[i].Name == "MissionWarning")
                {
                    wIndex = i;
                    break;
                }
            }

            if (wIndex >= 0)
            {
                mainView.TopMenuToolStrip.Items.Insert(wIndex, tsButton);
            }
            else
            {
                mainView.TopMenuToolStrip.Items.Add(tsButton);
            }

            // Set RFoverlay TopMenuToolStrip button visibility
            tsButton.Visible = true;
            tsButton.AutoSize = true;
            tsButton.Click += TsButton_Click;

            // Keeps the icon matched to the day or night theme whenever the colour mode changes.
            MainView.ColorModeSwitched += new EventHandler((object sender, EventArgs e) =>
            {
                tsButton.Image = MainView.isDayMode ? Resources.radioLink : Resources.radioLink_b;
            });
            // Prevents adding the overlay twice. Inserting at index 0 puts it first in the map's
            // overlay list.
            if (!MainView._dockMap.MapHelper.MapControl.Overlays.Contains(infooverlay))
            {
                MainView._dockMap.MapHelper.MapControl.Overlays.Insert(0, infooverlay);
            }
            MainView._dockMap.OnFlightRouteGenerated += new EventHandler<torsaFen.Forms.Docking.DockMap.FlightRouteEventArgs>(OnFlightRouteGenerated);
        }

        private void OnFlightRouteGenerated(object sender, EventArgs e)
        {
           
            try
            {
                // Clearing first means that hiding the overlay leaves no marker behind. Any
                // exception while tracing is swallowed, which leaves the overlay empty.
                infooverlay.Clear();
                if (MainView.isRadioLinkShow)
                {
                    DrawRadiolinkTrace(MainView.Mission.GeneratePlainMission());
                }
            }
            catch { }
        }
        private void TsButton_Click(object sender, EventArgs e)
        {
            // Flips the shared flag that OnFlightRouteGenerated checks, then asks the map to
            // regenerate the flight route with the new setting.
            MainView.isRadioLinkShow = !MainView.isRadioLinkShow;
            MainView._dockMap.GenerateFlightRoute();
        }

        private void DrawRadiolinkTrace(List<Locationwp> Route)
        {
            // The first waypoint is passed as the device position. 5 is the device height, which
            // the tracer adds on top of terrain altitude.
            if (Route.Count > 0)
            {
                RadioLinkTracer radioLinkTracer = new RadioLinkTracer(
                   Route[0].toLatLonAlt(),
                   Route,
                   5);
                // A marker is built only when samples exist, because GMapMarkerRadioLink reads the
                // first one.
                if (radioLinkTracer.RadioLink.Count > 0)
                {
                    var RLmarker = new GMapMarkerRadioLink(radioLinkTracer.RadioLink);
                    infooverlay.Markers.Add(RLmarker);
                }
            }
        }
    }
}
