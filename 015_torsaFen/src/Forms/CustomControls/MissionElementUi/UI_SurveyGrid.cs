/*
 * Builds the editing rows for one survey item and wires each row to the shared SurveyMissionItem
 * sGrid. Rows for altitude, spacing, trigger distance, angle, turnaround, lane separation,
 * sidelap, overlap, terrain range and cross altitude only reveal the Apply row when they change.
 * Apply copies them into sGrid, reconciles spacing and trigger distance with sidelap and overlap,
 * and calls Update then ForceMissionUpdate. Cancel reloads those rows from sGrid. The camera
 * preset, cross pattern, start point swap, calibration check box and altitude-frame menu write
 * sGrid as soon as they are used.
 */
using torsaFen.SeldaTra;
using torsaFen.MissionStorage;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls.MissionElementUi
{
    /// <summary>
    /// Builds the editing rows for one area survey item; edits to geometry rows are staged until
    /// Apply, while preset, cross pattern, start point and calibration changes take effect at once.
    /// </summary>
    public static class UI_SurveyGrid
    {
        public static Control[] GenerateControls(int WaypointID, SurveyMissionItem sGrid)
        {
            var generatedCotrols = new List<Control>();
            // The Lidar height warning is worked out here, and again after Apply and Cancel, from
            // the stored sGrid.Altitude rather than the value typed in the row.
            var altitudeWarningBox = new SingleRowLabelBox("Note: for the best results and to achieve a 3cm accuracy and precision, it is advised to plan your mission at a height of 50 meters.") { Visible = (sGrid.Altitude > sGrid.Camera.maxRecomendedHeight && sGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar) };
            var applyActionButton = new SingleRowButtonApplyCancel("Apply", "Cancel", true, true) { Name = "ApplyButton", Visible = false };
            // Frame 3 is the relative-altitude frame; otherwise the label depends on whether
            // terrain following is on.
            Func<string> altitudeLabel = () => sGrid.frame == (byte)MavLinkNet.MavFrame.FRAME_GLOBAL_RELATIVE_ALT ? "Altitude Relative (m):" : sGrid.DoTerrainFollowing ? "Over Terrain (m):" : "Altitude Absolute (m):";
            // Altitude, angle, lane separation, sidelap, overlap and terrain range are shown in
            // their stored units, while distance rows go through the units converter.
            var surveyAltitude = new SingleRowTextBox(altitudeLabel(), (float)sGrid.Altitude, 20, float.MaxValue, 10, false);

            // The terrain range row is collapsed to zero height while terrain following is off.
            var surveyAltitudeRange = new SingleRowTextBox("Terrain Range (m):", (float)sGrid.terrain_follow_alt_range_m, 0, 100, 1, true) { Height = sGrid.DoTerrainFollowing ? surveyAltitude.Height : 0 };

            // The bounds and step are converted with the value, so they stay the same physical
            // distances in any display unit. Apply turns the row value back with
            // DistanceToApUnits.
            var surveySpacingRow = new SingleRowTextBox("Spacing (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Spacing), (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            var surveyTriggerDistanceRow = new SingleRowTextBox("Trigger distance (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.TrigDist), (float)MainView.UnitsConverter.DistanceToDisplayUnits(1), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            var surveyAngleRow = new SingleRowTextBox("Angle (deg):", (float)sGrid.Angle, 0, 359, 5, true);
            var surveyTurnaroundRow = new SingleRowTextBox("Turnaround (" + MainView.UnitsConverter.GetDistanceUnits + "):", (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Overshoot), (float)MainView.UnitsConverter.DistanceToDisplayUnits(0), (float)MainView.UnitsConverter.DistanceToDisplayUnits(100000), (float)MainView.UnitsConverter.DistanceToDisplayUnits(10), true);
            // Lane separation is stored as an int, so Apply truncates whatever the row holds.
            var laneSeparationRow = new SingleRowTextBox("Lane separation:", sGrid.LaneSeparation, 0, 10, 1, true);
            // An empty preset name shows as "Not Set". Choosing an entry writes its name onto
            // sGrid.Camera at once.
            var cameraPreset = new SingleRowComboBox("Camera preset:", sGrid.Camera.CameraPresetName.Length > 0 ? sGrid.Camera.CameraPresetName : "Not Set", CameraPreset.GetInstance().GetCameraPresets());
            // Sidelap and overlap live on sGrid.Camera as ints, and Apply casts the row values
            // when it writes them back.
            var surveySidelap = new SingleRowTextBox("Sidelap %:", sGrid.Camera.Sidelap, 1, 90, 1, true);
            var surveyOverlap = new SingleRowTextBox("Overlap %:", sGrid.Camera.Overlap, 1, 90, 1, true);
            var enableCalibration = new SingleRowCheckBox("Calibration: ", "Enabled", sGrid.EnableCalibrationShapes);
            var crossPattern = new SingleRowCheckBox("Cross pattern: ", "Enabled", sGrid.DoCrosspattern);
            // The second pass flies at its own altitude; the row shows only with the cross pattern.
            var crossAltitude = new SingleRowTextBox("Cross altitude (m):", (float)sGrid.Altitude2, 20, float.MaxValue, 10, false) { Visible = sGrid.DoCrosspattern };
            var swapStartPoint = new SingleRowButton("Swap start point", true);

            // The altitude label's context menu is the only place where the altitude frame is
            // changed.
            var contextMenu = new ContextMenu();
            surveyAltitude.LabelContextMenu = contextMenu;

            // Changing the frame is not staged: it writes sGrid and the mission waypoint at once,
            // then relabels the altitude row and opens or collapses the terrain range row.
            Action<bool, MavLinkNet.MavFrame> changeFrame = (terrain, frame) =>
            {
                sGrid.DoTerrainFollowing = terrain;
                sGrid.frame = (byte)frame;
                MainView.Mission.ModifyWaypointFrame(WaypointID, frame, false);
                surveyAltitude.LabelText = altitudeLabel();
                surveyAltitudeRange.Height = sGrid.DoTerrainFollowing ? surveyAltitude.Height : 0;
            };
            MenuItem menuItemChangeToAbsFrame = new MenuItem("Absolute");
            MenuItem menuItemChangeToRelFrame = new MenuItem("Relative");
            MenuItem menuItemChangeToTerrainFrame = new MenuItem("Terrain");
            // Absolute and Terrain both use MAV_FRAME_GLOBAL and differ only in
            // DoTerrainFollowing. Picking Terrain, for example, leaves the frame global but makes
            // altitudeLabel return "Over Terrain (m):".
            menuItemChangeToAbsFrame.Click += (s, e) => changeFrame(false, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL);
            menuItemChangeToRelFrame.Click += (s, e) => changeFrame(false, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL_RELATIVE_ALT);
            menuItemChangeToTerrainFrame.Click += (s, e) => changeFrame(true, MavLinkNet.MavFrame.MAV_FRAME_GLOBAL);
            contextMenu.MenuItems.AddRange(new MenuItem[] { menuItemChangeToAbsFrame, menuItemChangeToRelFrame, menuItemChangeToTerrainFrame });

            // Trigger distance and overlap apply only to a photo camera, while calibration shapes
            // apply only to Lidar.
            Action<PhotoCamera.PayloadType> toggler = type =>
            {
                // Only PhotoCamera counts as a photo payload here, so every other payload type
                // hides trigger distance and overlap and shows the calibration row.
                bool visible = type == PhotoCamera.PayloadType.PhotoCamera;
                surveyTriggerDistanceRow.Visible = visible;
                surveyOverlap.Visible = visible;
                enableCalibration.Visible = !visible;
            };
            // Sets the first visibility from the current payload; the preset handler runs the
            // toggler again after each change.
            toggler(sGrid.Camera.payloadType);

            // Events
            EventHandler staged = (object sender, EventArgs e) => { applyActionButton.Visible = true; };
            // Each of these handlers only reveals Apply. The typed values stay in the rows until
            // Apply reads them or Cancel overwrites them.
            surveyAltitude.OnValueChanged += staged;
            surveyAltitudeRange.OnValueChanged += staged;
            surveySpacingRow.OnValueChanged += staged;
            surveyTriggerDistanceRow.OnValueChanged += staged;
            surveyAngleRow.OnValueChanged += staged;
            surveyTurnaroundRow.OnValueChanged += staged;
            laneSeparationRow.OnValueChanged += staged;
            surveySidelap.OnValueChanged += staged;
            surveyOverlap.OnValueChanged += staged;
            crossAltitude.OnValueChanged += staged;

            applyActionButton.OnApplyPressed += (object sender, EventArgs e) =>
            {
                // Values are written in this order. Turnaround converts from display units back to
                // autopilot units.
                sGrid.Altitude = (float)surveyAltitude.Value;
                sGrid.Altitude2 = (float)crossAltitude.Value;
                sGrid.Angle = surveyAngleRow.Value;
                sGrid.Overshoot = MainView.UnitsConverter.DistanceToApUnits(surveyTurnaroundRow.Value);
                sGrid.LaneSeparation = (int)laneSeparationRow.Value;
                sGrid.terrain_follow_alt_range_m = (float)surveyAltitudeRange.Value;
                // Keeps the range row's height in step with DoTerrainFollowing.
                surveyAltitudeRange.Height = sGrid.DoTerrainFollowing ? surveyAltitude.Height : 0;

                if (sGrid.Camera.Sidelap == (int)surveySidelap.Value && sGrid.Camera.Overlap == (int)surveyOverlap.Value)
                {
                    double trigDist = MainView.UnitsConverter.DistanceToApUnits(surveyTriggerDistanceRow.Value);
                    double spacing = MainView.UnitsConverter.DistanceToApUnits(surveySpacingRow.Value);
                    // The comparison is made in autopilot units against the stored values. If
                    // neither one differs, nothing is recomputed here.
                    if (trigDist != sGrid.TrigDist || spacing != sGrid.Spacing)
                    {
                        sGrid.TrigDist = trigDist;
                        // The cast to int drops any fraction of the computed overlap or sidelap
                        // before it reaches the row.
                        surveyOverlap.Value = (int)sGrid.Camera.GetOverlap(sGrid.TrigDist, sGrid.GroundRes.GroundResHeight);
                        sGrid.Spacing = spacing;
                        surveySidelap.Value = (int)sGrid.Camera.GetSidelap(sGrid.Spacing, sGrid.GroundRes.GroundResWidth);
                    }
                }

                // Sidelap and overlap must be stored before UpdateCameraSettings runs. The spacing
                // and trigger rows are then reloaded from sGrid so they show what it produced.
                sGrid.Camera.Sidelap = (int)surveySidelap.Value;
                sGrid.Camera.Overlap = (int)surveyOverlap.Value;
                sGrid.UpdateCameraSettings();
                surveySpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Spacing);
                surveyTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.TrigDist);
                // Update runs before ForceMissionUpdate, so the mission gets the regenerated grid
                // under this WaypointID.
                sGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
                applyActionButton.Visible = false;
                altitudeWarningBox.Visible = (sGrid.Altitude > sGrid.Camera.maxRecomendedHeight && sGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar);
            };
            applyActionButton.OnCancelPressed += (object sender, EventArgs e) =>
            {
                // Cancel restores only the staged rows. The frame, preset, cross pattern and
                // calibration were already written to sGrid and are not undone here.
                surveyAltitude.Value = (float)sGrid.Altitude;
                crossAltitude.Value = (float)sGrid.Altitude2;
                surveySpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Spacing);
                surveyTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.TrigDist);
                surveyAngleRow.Value = (float)sGrid.Angle;
                surveyTurnaroundRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Overshoot);
                laneSeparationRow.Value = sGrid.LaneSeparation;
                surveySidelap.Value = sGrid.Camera.Sidelap;
                surveyOverlap.Value = sGrid.Camera.Overlap;
                surveyAltitudeRange.Value = (float)sGrid.terrain_follow_alt_range_m;
                applyActionButton.Visible = false;
                altitudeWarningBox.Visible = (sGrid.Altitude > sGrid.Camera.maxRecomendedHeight && sGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar);
            };
            // A null selection keeps the old preset name, but the visibility, recompute and
            // mission push below still run.
            cameraPreset.OnValueChanged += (object sender, EventArgs e) =>
            {
                if (cameraPreset.SelectedValue != null)
                {
                    sGrid.Camera.CameraPresetName = cameraPreset.SelectedValue;
                }
                toggler(sGrid.Camera.payloadType);
                if (sGrid.Camera.payloadType == PhotoCamera.PayloadType.Lidar)
                {
                    // For Lidar the altitude is set straight to the camera's recommended maximum,
                    // in both sGrid and the row, without going through Apply.
                    sGrid.Altitude = sGrid.Camera.maxRecomendedHeight;
                    surveyAltitude.Value = sGrid.Camera.maxRecomendedHeight;
                }
                // Same recompute, reload and push sequence as the end of Apply.
                sGrid.UpdateCameraSettings();
                surveySpacingRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.Spacing);
                surveyTriggerDistanceRow.Value = (float)MainView.UnitsConverter.DistanceToDisplayUnits(sGrid.TrigDist);
                sGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            // The flag is applied at once, but the cross altitude value shown or hidden here stays
            // staged until Apply.
            crossPattern.OnValueChanged += (object sender, EventArgs e) =>
            {
                sGrid.DoCrosspattern = crossPattern.IsChecked;
                crossAltitude.Visible = crossPattern.IsChecked;
                sGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            // The start point is changed on sGrid, and the grid is regenerated before the mission
            // is updated.
            swapStartPoint.OnPressed += (object sender, EventArgs e) =>
            {
                sGrid.SwitchGridStartPoint();
                sGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };
            // The calibration flag is written straight to sGrid, then the grid is regenerated and
            // pushed to the mission.
            enableCalibration.OnValueChanged += (object sender, EventArgs e) =>
            {
                sGrid.EnableCalibrationShapes = enableCalibration.IsChecked;
                sGrid.Update();
                MainView.Mission.ForceMissionUpdate(WaypointID, Mission.Action.Modify);
            };

            generatedCotrols.Add(applyActionButton);
            generatedCotrols.Add(surveySidelap);
            generatedCotrols.Add(surveyOverlap);
            generatedCotrols.Add(cameraPreset);
            generatedCotrols.Add(swapStartPoint);
            generatedCotrols.Add(enableCalibration);
            generatedCotrols.Add(crossAltitude);
            generatedCotrols.Add(crossPattern);
            generatedCotrols.Add(laneSeparationRow);
            generatedCotrols.Add(surveyTurnaroundRow);
            generatedCotrols.Add(surveyAngleRow);
            generatedCotrols.Add(surveyTriggerDistanceRow);
            generatedCotrols.Add(surveySpacingRow);
            generatedCotrols.Add(altitudeWarningBox);
            generatedCotrols.Add(surveyAltitudeRange);
            generatedCotrols.Add(surveyAltitude);

            // disable controls if the mission is locked.
            foreach (Control c in generatedCotrols)
            {
                // MissionLocked is read only while the rows are built. Every row, the Apply row
                // included, takes its state from it.
                c.Enabled = !MainView.MissionLocked;
            }

            return generatedCotrols.ToArray();
        }
    }
}
