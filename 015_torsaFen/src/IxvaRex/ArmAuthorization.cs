/*
 * Gates arming when the vehicle stands in a restricted geozone or terrain tiles are missing.
 * HandleRequest answers the vehicle's arm authorization request with a command acknowledgement. It
 * accepts when there is nothing to confirm or a fresh pilot confirmation exists. Otherwise it
 * denies at once, asks the pilot on the UI thread and, on Yes, sends the arm command again.
 * PilotAllowsArming runs the same checks synchronously for the Fly button. All paths share two
 * fields under one lock: confirmedUntil, the window in which a Yes counts, which VehicleArmed
 * consumes; and dialogOpen, which allows only one confirmation at a time.
 */
using torsaFen.SeldaTra;
using torsaFen.Forms.Dialogs;
using MavLinkNet;
using SpeechEngine;
using Translate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace torsaFen.IxvaRex
{
    /*  Restricted area and missing terrain data hold the arming until the pilot confirms it;
        the pilot's decision is logged. */
    public static class ArmAuthorization
    {
        /// <summary>
        /// Question text of the restricted area dialog in AskPilot.
        /// </summary>
        public const string ConfirmationText = "You are proceeding to take off in a restricted area, please confirm that you have obtained proper authorization to fly in this area under your own responsibility.";
        public const byte GcsSystemId = 255;

        private const int ApprovalValidS = 2;     //pilot's quick approval, the arm command follows at once
        private const int ConfirmationValidS = 10;//after a slow confirmation the arm command may follow a little later
        private const int DialogTimeoutS = 30;
        private const int DialogWidth = 480;
        /// <summary>
        /// Echoed in the acknowledgement's Command field so that the vehicle can match the answer
        /// to its request.
        /// </summary>
        private const ushort ArmAuthorizationCommand = 3001;

        private static readonly object sync = new object();
        /// <summary>
        /// DateTime.MinValue means no confirmation: DateTime.Now is never earlier than it, so
        /// IsConfirmed returns false.
        /// </summary>
        private static DateTime confirmedUntil = DateTime.MinValue;
        /// <summary>
        /// True from a successful ReserveDialog until AskPilot's finally block; this keeps a second
        /// request from stacking another dialog.
        /// </summary>
        private static bool dialogOpen = false;

        /// <summary>
        /// Reads and clears the confirmation window in one locked step, so one pilot Yes covers a
        /// single arming only. The terrain warning is given only when arming happened outside such
        /// a window while tiles are missing.
        /// </summary>
        public static void VehicleArmed()
        {
            bool authorized;
            lock (sync)
            {
                authorized = DateTime.Now < confirmedUntil;
                confirmedUntil = DateTime.MinValue;
            }
            List<string> missing = TerrainCoverage.MissingTiles;
            if (!authorized && missing.Count > 0)
            {
                MessageColorManager.AddMessage("Armed without terrain data for: " + TerrainCoverage.Describe(missing) + ". Altitudes above ground use the take-off height, the terrain warning ahead is off.",
                    "GCS", "Warning", "DockMessages", false);
                // Speech runs on a thread-pool thread, so the caller does not wait for it.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        SpeechEngine.SpeechEngine.GetInstance().Say("Armed without terrain data");
                    }
                    catch
                    {
                        //the voice warning is optional
                    }
                });
            }
        }

        /// <summary>
        /// The Denied answer is sent before the dialog, so the vehicle gets an immediate reply.
        /// After a Yes, DoARM makes the vehicle ask again. That second request finds IsConfirmed
        /// true within ConfirmationValidS (10 s) and gets Accepted.
        /// </summary>
        public static void HandleRequest(MAVConnection connection, byte vehicleSysId, byte vehicleCompId)
        {
            List<GeoZone> zones = RestrictedZonesAtVehicle();
            List<string> missing = TerrainCoverage.MissingTiles;
            if (zones.Count == 0 && missing.Count == 0)
            {
                SendAnswer(connection, vehicleSysId, vehicleCompId, MavResult.Accepted);
                return;
            }

            if (IsConfirmed())
            {
                SendAnswer(connection, vehicleSysId, vehicleCompId, MavResult.Accepted);
                MainView.log.Info("Arm authorization: approved, confirmed by the pilot. " + Reasons(zones, missing));
                return;
            }

            SendAnswer(connection, vehicleSysId, vehicleCompId, MavResult.Denied);
            if (!ReserveDialog()) return;//the confirmation is open already, Denied was just sent
            MessageColorManager.AddMessage("Arming held, confirmation required. " + Reasons(zones, missing),
                "GCS", "Warning", "DockMessages", false);
            MainView.log.Info("Arm authorization: denied, pilot asked. " + Reasons(zones, missing));
            // BeginInvoke queues the dialog on the main view's thread and returns at once, so this
            // method never waits for the pilot.
            MainView.GetInstance().BeginInvoke((Action)(() =>
            {
                if (AskPilot(zones, missing))
                    connection.DoARM(true, false);
            }));
        }

        /*  Fly button: the confirmation is asked only when the vehicle could refuse arming,
            not when a confirmation dialog is on screen already. */
        public static bool PilotAllowsArming()
        {
            List<GeoZone> zones = RestrictedZonesAtVehicle();
            List<string> missing = TerrainCoverage.MissingTiles;
            // Nothing to confirm: arming goes ahead without a dialog and without setting the
            // confirmation window.
            if (zones.Count == 0 && missing.Count == 0) return true;
            if (IsConfirmed()) return true;
            if (!ReserveDialog())
            {
                MessageColorManager.AddMessage("Arming: the confirmation is still open",
                    "GCS", "Warning", "DockMessages", false);
                return false;//the open confirmation will lead to the arm command on its own
            }

            bool yes = false;
            MainView main = MainView.GetInstance();
            // Invoke blocks until AskPilot has finished on the UI thread; the closure carries its
            // answer back in yes.
            if (main.InvokeRequired)
                main.Invoke((Action)(() => { yes = AskPilot(zones, missing); }));
            else
                yes = AskPilot(zones, missing);
            return yes;
        }

        /*  Restricted zones only: informational and warning zones never cost a confirmation. */
        private static List<GeoZone> RestrictedZonesAtVehicle()
        {
            // Exact string match, so any other Effect, including null or a differently spelled
            // value, counts as restricted.
            return GeoZones.AtVehicle().Where(zone => zone.Effect != "InformationOnly" && zone.Effect != "WarningOnly").ToList();
        }

        /*  One yes/no question per failed reason, the arming is held as long as any of them is refused. */
        private static bool AskPilot(List<GeoZone> zones, List<string> missing)
        {
            // Must be entered only after ReserveDialog succeeded; the finally block clears
            // dialogOpen on every exit, including exceptions, so a later request can ask again.
            try
            {
                if (zones.Count > 0)
                {
                    // Any dialog result other than Yes counts as a refusal.
                    bool yes = new ConfirmationDialog("RESTRICTED AREA", ConfirmationText, "Yes", "No",
                        DialogTimeoutS, DialogWidth, MainView.GetInstance()).Result == DialogResult.Yes;
                    LogAnswer("Restricted area " + ZoneNames(zones), yes);
                    // The first refusal ends the questions, so the terrain question is not asked
                    // after a No here.
                    if (!yes) return false;
                }
                if (missing.Count > 0)
                {
                    bool yes = new ConfirmationDialog("TERRAIN DATA MISSING",
                        "Terrain data (SRTM) are missing for the flight area: " + TerrainCoverage.Describe(missing) + ".\nAltitudes above ground are estimated from the take-off height, the terrain warning ahead is off.\nDo you want to arm?",
                        "Yes", "No", DialogTimeoutS, DialogWidth, MainView.GetInstance()).Result == DialogResult.Yes;
                    LogAnswer("Terrain data missing (" + TerrainCoverage.Describe(missing) + ")", yes);
                    if (!yes) return false;
                }
                // Reached only when every question that was asked got Yes; the window then lasts
                // ConfirmationValidS seconds from this moment.
                lock (sync)
                {
                    confirmedUntil = DateTime.Now.AddSeconds(ConfirmationValidS);
                }
                return true;
            }
            finally
            {
                lock (sync)
                {
                    dialogOpen = false;
                }
            }
        }

        private static void LogAnswer(string question, bool yes)
        {
            string answer = yes ? "Yes" : "No";
            MessageColorManager.AddMessage(question + ": pilot answered " + answer + " to the arming confirmation",
                "GCS", "Info", "DockMessages", false);
            MainView.log.Info("Arm authorization: pilot answered " + answer + ". " + question);
        }

        /// <summary>
        /// Test-and-set under the lock, so of two threads asking at once only one gets true and
        /// opens the dialog.
        /// </summary>
        private static bool ReserveDialog()
        {
            lock (sync)
            {
                if (dialogOpen) return false;
                dialogOpen = true;
                return true;
            }
        }

        private static bool IsConfirmed()
        {
            lock (sync)
            {
                return DateTime.Now < confirmedUntil;
            }
        }

        private static void SendAnswer(MAVConnection connection, byte vehicleSysId, byte vehicleCompId, MavResult result)
        {
            // ResultParam2 carries ApprovalValidS (2 s) as the validity of the approval.
            connection.SendMessage(new UasCommandAck
            {
                Command = (MavCmd)ArmAuthorizationCommand,
                Result = result,
                Progress = (byte)1,
                ResultParam2 = ApprovalValidS, //pilot approval validity [s]
                TargetSystem = vehicleSysId,
                TargetComponent = vehicleCompId,
            });
        }

        private static string Reasons(List<GeoZone> zones, List<string> missing)
        {
            // Example: one zone "A" plus missing tiles gives "Restricted area: A. Terrain data
            // missing: …"; with neither, the result is an empty string.
            List<string> reasons = new List<string>();
            if (zones.Count > 0) reasons.Add("Restricted area: " + ZoneNames(zones));
            if (missing.Count > 0) reasons.Add("Terrain data missing: " + TerrainCoverage.Describe(missing));
            return string.Join(". ", reasons);
        }

        private static string ZoneNames(List<GeoZone> zones)
        {
            // Example: a zone named "Park" with Effect "Restricted" gives "Park (Restricted)"; a
            // blank Effect gives just "Park".
            return string.Join(", ", zones.Select(zone => string.IsNullOrWhiteSpace(zone.Effect) ? zone.Name : zone.Name + " (" + zone.Effect + ")"));
        }
    }
}
