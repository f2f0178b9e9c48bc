/*
 * Builds the property-editor rows for a corridor survey item and wires each row's events back to
 * the shared CorridorMissionItem and to MainView.Mission. Numeric rows only mark the item dirty;
 * the Apply handler copies every edited value into the item in one pass, lets the camera model
 * reconcile spacing, trigger distance and percentages, then refreshes the rows and forces a
 * mission update. The camera preset, grid-mode checkbox, start-point swap, calibration checkbox
 * and altitude-frame menu act at once, without Apply. Cancel reloads each row from the item, so
 * the item stays the single source of truth between edits.
 */
using torsaFen.SeldaTra;
using torsaFen.MissionStorage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    public static class UI_CorridorGrid
    {
        /// <summary>
        /// Returns the rows in the order they were added, from the Apply/Cancel bar down to the
        /// altitude row; every handler closes over cGrid and WaypointID, so the controls stay bound
        /// to this one item for their lifetime.
        /// </summary>
        public static Control[] GenerateControls(int WaypointID, CorridorMissionItem cGrid)
        {
            var generatedCotrols = new List<Control>();
            // The warning shows only when two things hold together: the payload is a Lidar and the
            // altitude is above that camera's recommended maximum. The same test is run again
            // after Apply and after Cancel.
            var altitudeWarningBox = new SingleRowLabelBox("Note: for the best results and to achieve a 3cm accuracy and precision, it is advised to plan your mission at a height of 50 meters.") { Visible = (cGrid.Altitude > cGrid.Camera.maxRecomendedHeight && cGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar) };
            // Hidden at creation; any value change shows it, and Apply or Cancel hides it again.
            var applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true) { Name = "ApplyButton", Visible = false };
            // The label follows the altitude frame: relative frame, then terrain following, then
            // absolute as the fallback. The value stays in metres, with a floor of 20 and no
            // practical ceiling.
            var corridorAltitude = new SingleRowTextBox(
                cGrid.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT ? "Altitude Relative (m):" : cGrid.DoTerrainFollowing ? "Over Terrain (m):" : "Altitude Absolute (m):", 
                (float)cGrid.Altitude, 
                20, float.MaxValue, 10, false);

            // The terrain range row is hidden by setting its height to 0 rather than through
            // Visible; it takes the altitude row's height only while terrain following is on.
            var surveyAltitudeRange = new SingleRowTextBox("Terrain Range (m):", (float)cGrid.terrain_follow_alt_range_m, 0, 100, 1, true) { Height = cGrid.DoTerrainFollowing ? corridorAltitude.Height : 0 };

            // Distances are held in autopilot units on cGrid and converted for display. The limits
            // are converted too, so they keep the same physical meaning in any unit system.
            var corridorSpacingRow = new SingleRowTextBox("Spacing (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Spacing), (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            var corridorTriggerDistanceRow = new SingleRowTextBox("Trigger distance (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.TrigDist), (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            var corridorWidthRow = new SingleRowTextBox("Width (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Width), (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            var corridorTurnaroundRow = new SingleRowTextBox("Turnaround (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Overshoot), (float)MainView.UnitsConverter.DistanceToDisplayUnits(0), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            // An empty preset name is shown as "Not Set".
            var cameraPreset = new SingleRowComboBox("Camera preset:", cGrid.Camera.CameraPresetName.Length > 0 ? cGrid.Camera.CameraPresetName : "Not Set", CameraPreset.GetInstance().GetCameraPresets());
            var corridorSidelap = new SingleRowTextBox("Sidelap %:", cGrid.Camera.Sidelap, 1, 90, 1, true);
            var corridorOverlap = new SingleRowTextBox("Overlap %:", cGrid.Camera.Overlap, 1, 90, 1, true);
            var enableCalibration = new SingleRowCheckBox("Calibration: ", "Enabled", cGrid.EnableCalibrationShapes);
            var corridorTypePanel = new Panel() { Dock = DockStyle.Top, Height = 27, Padding = new Padding(3) };
            corridorTypePanel.Controls.Add(new Label() { Text = "Corridor type:", AutoSize = true, Location = new Point(6, 7) });
            var corridorTypeCB = new CheckBox() { Checked = cGrid.isGrid, Dock = DockStyle.Right, Width = 110, Text = "Grid Mode" };
            corridorTypePanel.Controls.Add(corridorTypeCB);
            var swapStartPoint = new SingleRowButton("Swap start point", true);

            // Switch between terrain alt and relative alt
            var contextMenu = new ContextMenu();
            // Right-clicking the altitude label opens the frame menu below.
            corridorAltitude.LabelContextMenu = contextMenu;

            MenuItem menuItemChangeToAbsFrame = new MenuItem("Absolute");
            MenuItem menuItemChangeToRelFrame = new MenuItem("Relative");
            MenuItem menuItemChangeToTerrainFrame = new MenuItem("Terrain");

            // Each frame handler does three things in turn: it updates the item's flag and frame,
            // tells the mission about the new frame, then recomputes the label and the range-row
            // height from the updated item.
            menuItemChangeToAbsFrame.Click += (s, e) =>
            {
                cGrid.DoTerrainFollowing = false;
                cGrid.frame = (byte)MavLinkNet.MavFrame.MAV_FRAME_GLOBAL;
                MainView.Mission.ModifyWaypointFrame(WaypointID, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL, false);
                corridorAltitude.LabelText = cGrid.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT ? "Altitude Relative (m):" : cGrid.DoTerrainFollowing ? "Over Terrain (m):" : "Altitude Absolute (m):";
                surveyAltitudeRange.Height = cGrid.DoTerrainFollowing ? corridorAltitude.Height : 0;
            };
            menuItemChangeToRelFrame.Click += (s, e) =>
            {
                cGrid.DoTerrainFollowing = false;
                cGrid.frame = (byte)MavLinkNet.MavFrame.MAV_FRAME_GLOBAL_RELATIVE_ALT;
                MainView.Mission.ModifyWaypointFrame(WaypointID, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL_RELATIVE_ALT, false);
                corridorAltitude.LabelText = cGrid.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT ? "Altitude Relative (m):" : cGrid.DoTerrainFollowing ? "Over Terrain (m):" : "Altitude Absolute (m):";
                surveyAltitudeRange.Height = cGrid.DoTerrainFollowing ? corridorAltitude.Height : 0;
            };
            // Terrain mode uses the global frame and is told apart from absolute only by
            // DoTerrainFollowing, which is why that flag is set before the label is worked out.
            menuItemChangeToTerrainFrame.Click += (s, e) =>
            {
                cGrid.DoTerrainFollowing = true;
                cGrid.frame = (byte)MavLinkNet.MavFrame.MAV_FRAME_GLOBAL;
                MainView.Mission.ModifyWaypointFrame(WaypointID, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL, false);
                corridorAltitude.LabelText = cGrid.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT ? "Altitude Relative (m):" : cGrid.DoTerrainFollowing ? "Over Terrain (m):" : "Altitude Absolute (m):";
                surveyAltitudeRange.Height = cGrid.DoTerrainFollowing ? corridorAltitude.Height : 0;
            };
            contextMenu.MenuItems.AddRange(new MenuItem[] { menuItemChangeToAbsFrame, menuItemChangeToRelFrame, menuItemChangeToTerrainFrame });

            // Shows or hides the rows that depend on the payload. PhotoCamera shows trigger
            // distance and overlap and hides calibration. Lidar, and any other type, does the
            // opposite. The int result is always 0 and only lets the lambda be a Func.
            Func<PhotoCamera.PayloadType, int> toggler = (type =>
            {
                bool visible = false;
                switch (type)
                {
                    case PhotoCamera.PayloadType.PhotoCamera:
                        visible = true; break;
                    case PhotoCamera.PayloadType.Lidar:
                        visible = false; break;
                }
                corridorTriggerDistanceRow.Visible = visible;
                corridorOverlap.Visible = visible;
                enableCalibration.Visible = !visible;
                return 0;
            });
            // Applies the initial visibility before any event can fire.
            toggler(cGrid.Camera.payloadType);

            // Events
            corridorAltitude.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorSpacingRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorTriggerDistanceRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorWidthRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorTurnaroundRow.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorSidelap.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            corridorOverlap.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            surveyAltitudeRange.OnValueChanged += (object sender, EventArgs e) =>
            {
                applyActionButton.Visible = true;
            };
            // Altitude, width, turnaround and terrain range are copied straight across; spacing
            // and trigger distance need the reconciliation below.
            applyActionButton.OnApplyPressed += (object sender, EventArgs e) =>
            {
                cGrid.Altitude = (float)corridorAltitude.Value;
                cGrid.Width = MainView.UnitsConverter.DistanceToApUnits(corridorWidthRow.Value);
                cGrid.Overshoot = MainView.UnitsConverter.DistanceToApUnits(corridorTurnaroundRow.Value);
                cGrid.terrain_follow_alt_range_m = (float)surveyAltitudeRange.Value;
                surveyAltitudeRange.Height = cGrid.DoTerrainFollowing ? corridorAltitude.Height : 0;

                // If the percentages were left alone but a distance was edited, the typed
                // distances win and the percentages are worked out from them. If a percentage was
                // edited, this block is skipped and the percentages win. For example, changing
                // only Spacing keeps the Sidelap box as it was, so Spacing is stored and Sidelap
                // is recalculated from it.
                if (cGrid.Camera.Sidelap == (int)corridorSidelap.Value && cGrid.Camera.Overlap == (int)corridorOverlap.Value)
                {
                    // The row values are in display units, so they are compared in autopilot units.
                    if(MainView.UnitsConverter.DistanceToApUnits(corridorTriggerDistanceRow.Value) != cGrid.TrigDist || MainView.UnitsConverter.DistanceToApUnits(corridorSpacingRow.Value) != cGrid.Spacing)
                    {
                        // TrigDist pairs with overlap against the ground-resolution height, and
                        // Spacing pairs with sidelap against the ground-resolution width.
                        cGrid.TrigDist = MainView.UnitsConverter.DistanceToApUnits(corridorTriggerDistanceRow.Value);
                        corridorOverlap.Value = (int)cGrid.Camera.GetOverlap(cGrid.TrigDist, cGrid.GroundRes.GroundResHeight);
                        cGrid.Spacing = MainView.UnitsConverter.DistanceToApUnits(corridorSpacingRow.Value);
                        corridorSidelap.Value = (int)cGrid.Camera.GetSidelap(cGrid.Spacing, cGrid.GroundRes.GroundResWidth);
                    }                 
                }
                        
                // The percentages, whether typed or just derived, are stored before
                // UpdateCameraSettings runs, so that call sees the final values.
                cGrid.Camera.Sidelap = (int)corridorSidelap.Value;
                cGrid.Camera.Overlap = (int)corridorOverlap.Value;
                cGrid.UpdateCameraSettings();
                // The distance rows are reloaded from the item after UpdateCameraSettings, so any
                // distance it changed shows up here. A typed distance that lost to an edited
                // percentage is overwritten at this point.
                corridorSpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Spacing);
                corridorTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.TrigDist);
                // The item is recomputed before the mission is notified, so the update carries the
                // new geometry.
                cGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
                applyActionButton.Visible = false;
                altitudeWarningBox.Visible = (cGrid.Altitude > cGrid.Camera.maxRecomendedHeight && cGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar);
            };
            // Restores each row from cGrid, which Apply last wrote, throwing away any unapplied
            // edits.
            applyActionButton.OnCancelPressed += (object sender, EventArgs e) =>
            {
                corridorAltitude.Value = (float)cGrid.Altitude;
                corridorSpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Spacing);
                corridorTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.TrigDist);
                corridorWidthRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Width);
                corridorTurnaroundRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Overshoot);
                corridorSidelap.Value = cGrid.Camera.Sidelap;
                corridorOverlap.Value = cGrid.Camera.Overlap;
                applyActionButton.Visible = false;
                altitudeWarningBox.Visible = (cGrid.Altitude > cGrid.Camera.maxRecomendedHeight && cGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar);
                surveyAltitudeRange.Value = (float)cGrid.terrain_follow_alt_range_m;
            };
            // A preset change is applied at once. A null selection keeps the current preset name,
            // but the steps after it still run.
            cameraPreset.OnValueChanged += (object sender, EventArgs e) =>
            {
                if (cameraPreset.SelectedValue != null)
                {
                    cGrid.Camera.CameraPresetName = cameraPreset.SelectedValue;
                }
                // Visibility is reset from the payload type after the name is set, so a new preset
                // can swap which rows are shown.
                toggler(cGrid.Camera.payloadType);
                if (cGrid.Camera.payloadType == PhotoCamera.PayloadType.PhotoCamera)
                {
                    cGrid.UpdateCameraSettings();
                    corridorSpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Spacing);
                    corridorTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.TrigDist);
                    cGrid.Update();
                }
                else
                {
                    // For a non-photo payload the altitude is forced to the camera's recommended
                    // maximum before the settings are recomputed. The altitude and spacing rows
                    // are then refreshed to match.
                    cGrid.Altitude = cGrid.Camera.maxRecomendedHeight;
                    cGrid.UpdateCameraSettings();
                    corridorAltitude.Value = cGrid.Camera.maxRecomendedHeight;
                    corridorSpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(cGrid.Spacing);
                }
                
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            // Grid mode is applied at once, and the spacing row can be edited only while grid mode
            // is checked.
            corridorTypeCB.CheckedChanged += (object sender, EventArgs e) =>
            {
                cGrid.isGrid = ((CheckBox)sender).Checked;
                corridorSpacingRow.Enabled = corridorTypeCB.Checked;
                cGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            swapStartPoint.OnPressed += (object sender, EventArgs e) =>
            {
                cGrid.SwitchGridStartPoint();
                cGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            // The calibration toggle writes the flag and regenerates the item straight away.
            enableCalibration.OnValueChanged += (object sender, EventArgs e) => {
                cGrid.EnableCalibrationShapes = enableCalibration.IsChecked;
                cGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };

            generatedCotrols.Add(applyActionButton);
            generatedCotrols.Add(corridorSidelap);
            generatedCotrols.Add(corridorOverlap);
            generatedCotrols.Add(cameraPreset);
            generatedCotrols.Add(swapStartPoint);
            generatedCotrols.Add(enableCalibration);
            generatedCotrols.Add(corridorTypePanel);
            generatedCotrols.Add(corridorTurnaroundRow);
            generatedCotrols.Add(corridorWidthRow);
            generatedCotrols.Add(corridorTriggerDistanceRow);
            generatedCotrols.Add(corridorSpacingRow);
            generatedCotrols.Add(altitudeWarningBox);
            generatedCotrols.Add(surveyAltitudeRange);
            generatedCotrols.Add(corridorAltitude);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                // MissionLocked is read once, when the rows are built.
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
