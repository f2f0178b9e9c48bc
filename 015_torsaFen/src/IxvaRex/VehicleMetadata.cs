using DarkUI.Forms;
using System;
using System.IO;
using System.Threading.Tasks;
using Utilities;

namespace torsaFen.IxvaRex
{
    // The sockets configuration and the parameter descriptions are files that are inside
    // the firmware, named by their own CRC, and it is they that say: which sockets the
    // firmware has and what lives on them, and for each UAV parameter its meaning. This
    // takes them from wherever they are first found: its cache, the files shipped with
    // torsaFen, the package server, the UAV's own filesystem.

    // torsaFen has one object for each of these files, told by its kind and its place on
    // the UAV.
    public static class VehicleMetadata
    {
        public static readonly VehicleMetadataFile SocketsConfigFile = new VehicleMetadataFile(
            "sockets_config", "/etc/extras/sockets_config.json.xz");

        public static readonly VehicleMetadataFile ParameterDescriptionsFile = new VehicleMetadataFile(
            // The shipped files are in the folder of the bundled descriptions.
            "parameters", "/etc/extras/parameters.json.xz",
            () => Path.GetDirectoryName(ParameterDescriptions.BundledFilePath()));


        // The size of the parameter descriptions file, for the time its reading takes.
        private const int ParameterDescriptionsBytes = 72000;

        // How long after no MAVLink FTP answer the files are asked for again.
        private const int NoAnswerRetryS = 30;

        // The generation of the connection these are for: a search of an earlier
        // connection is not asked again for the current one.
        private static int connectionNumber;

        public static event Action Changed;
        internal static void TellChanged() => Changed?.Invoke();


        // True when one of the files got no MAVLink FTP answer on this link.
        public static bool NoFtpOnThisLink =>
            SocketsConfigFile.Status == VehicleMetadataFile.State.NoFtpAnswer ||
            ParameterDescriptionsFile.Status == VehicleMetadataFile.State.NoFtpAnswer;

        // Past files must not be used with another UAV, this is called when the
        // connection goes and the vehicle data is forgotten with it, what the next
        // connection looks for starts again from zero.
        public static void Forget()
        {
            connectionNumber++;
            SocketsConfigFile.Forget();
            ParameterDescriptionsFile.Forget();
            TellChanged();
        }


        // Looks for both files. When torsaFen got no MAVLink FTP answer: 30 seconds later,
        // if the connection is still the same and the UAV is not armed, asked again.
        public static async Task LookForFiles()
        {
            // The generation is taken before the searches. The delay check below compares it with
            // the current one, so a retry is never made for a UAV connected later.
            var connection = connectionNumber;
            // The files are looked for one after the other, so the two MAVLink FTP exchanges never
            // share the link at the same time.
            await SocketsConfigFile.LookForIt();
            await ParameterDescriptionsFile.LookForIt();

            if (!NoFtpOnThisLink)
            {
                return;
            }
            // A search that was already given back does not start again unless it is Failed.
            // LookAgainAfterNoAnswer is what frees a NoFtpAnswer search for a second try.
            await Task.Delay(NoAnswerRetryS * 1000);

            // After the delay the connection may have closed or the UAV may have been armed. In
            // either case no FTP traffic is sent.
            if (connection != connectionNumber || MainView.MavConnection == null ||
                MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                return;
            }
            await SocketsConfigFile.LookAgainAfterNoAnswer();
            await ParameterDescriptionsFile.LookAgainAfterNoAnswer();
        }


        // On the page about the UAV's parameters: the descriptions are not found
        // anywhere else, the UAV's own copy is offered, and read with the user's consent.
        public static async Task OfferParameterDescriptions(string pageTitle)
        {
            if (!torsaFen.TorteVio.SafetyCheck.UavConnected)
            {
                return;
            }

            var file = ParameterDescriptionsFile;
            // A search already running, or one that is finished, is left as it is. Only a search
            // that has not started or that failed is started here, and then waited for.
            if (file.Status == VehicleMetadataFile.State.NotLooked || file.Status == VehicleMetadataFile.State.Failed)
            {
                await file.LookForIt();
            }
            // When the status is OnVehicleOnly, the CRC was read over FTP on this link, so a read
            // of the file can be offered.
            if (file.Status != VehicleMetadataFile.State.OnVehicleOnly || MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                return;
            }

            // One answer per 239-byte MAVLink FTP chunk, at the link's last answer time.
            double onLink = Math.Ceiling(ParameterDescriptionsBytes / 239.0) * MavFtp.LastAnswerTimeMs / 1000.0;
            if (DarkMessageBox.ShowWarning(
                    "torsaFen does not have the parameter descriptions of this UAV's firmware (not in its cache, not on Fabrikam's package server).\n\n"
                    + string.Format("Read them from the UAV now? About 70 KB, about {0:0} s over this link.\n\n",
                                   Math.Max(5.0, Math.Round(onLink / 5.0) * 5.0))
                    + "No: torsaFen's bundled descriptions are used (they may differ from this firmware).",
                    pageTitle, DarkDialogButton.YesNo) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            int lastQuarter = 0;
            Translate.MessageColorManager.AddMessage(pageTitle + ": reading the parameter descriptions from the UAV...", "GCS", "", "DockMessages", false);
            try
            {
                await file.ReadFromVehicle((read, size) =>
                {
                    // Progress is given in quarters, and 100 % is left out, because the message
                    // after the read says it is done.
                    int quarter = size > 0 ? (int)(4 * read / size) : 0;
                    if (quarter > lastQuarter && quarter < 4)
                    {
                        Translate.MessageColorManager.AddMessage(string.Format("{0}: parameter descriptions {1} %", pageTitle, quarter * 25), "GCS", "", "DockMessages", false);
                    }
                    // lastQuarter never goes down, so each of 25, 50 and 75 % is shown at most
                    // once.
                    lastQuarter = Math.Max(lastQuarter, quarter);
                });
                Translate.MessageColorManager.AddMessage(pageTitle + ": parameter descriptions read from the UAV (" + file.FileName + ").", "GCS", "", "DockMessages", false);
            }
            catch (OperationCanceledException)
            {
                Translate.MessageColorManager.AddMessage(pageTitle + ": reading the parameter descriptions stopped, the UAV was armed.", "GCS", "Warning", "DockMessages", false);
            }
            catch (Exception e)
            {
                Translate.MessageColorManager.AddMessage(pageTitle + ": the parameter descriptions could not be read from the UAV: " + e.Message, "GCS", "Warning", "DockMessages", false);
            }
        }
    }
}
