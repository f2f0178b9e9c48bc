using DarkUI.Controls;
using DarkUI.Forms;
using DarkUI.Win32;
using torsaFen.SeldaTra;
using torsaFen.ElbeLor;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using DarkUI.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using OxyPlot.Axes;
using OxyPlot.Series;
namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Reads the vehicle's parameters. The autopilot id and the hash of the parameter list are asked first; when a
    /// set stored for that autopilot has the same hash and parameter count, its values are taken from the store and
    /// only the parameters the autopilot changes on its own are read by name. Otherwise the whole list is requested,
    /// the values still missing are asked by index, and the complete set is stored.
    /// </summary>
    public class readAllParams
    {
        private const int AutopilotIdWaitSecondsOnGround = 15;
        private const int AutopilotIdWaitSecondsArmed = 5;

        private const int HashRequestTries = 5;
        private const double HashAnswerWaitSeconds = 3.0;
        private const double ListSilenceSeconds = 3.0;
        private const int ListRequestTries = 5;
        private const double FirstAnswerWaitSeconds = 5.0;
        private const int MissingValueRounds = 5;
        private const int RequestsPerBurst = 10;
        private const double BurstAnswerWaitSeconds = 1.5;

        /// <summary>
        /// The parameters the autopilot updates on its own (flight time and flight count), read by name while armed
        /// when the stored set is still current.
        /// </summary>
        private static readonly string[] VolatileParametersTorsaFenUses = new string[]
        {
            "LND_FLIGHT_T_HI", "LND_FLIGHT_T_LO", "LND_FLIGHT_COUNT"
        };

        /// <summary>
        /// Raised when reading the parameters has ended, whether it succeeded or not.
        /// </summary>
        public event EventHandler AllParamsRead;
        protected virtual void onAllParamsRead(EventArgs e)
        {
            EventHandler handler = AllParamsRead;
            if (handler != null)
                handler(this, e);
        }

        private readonly object receivedLock = new object();
        private readonly HashSet<ushort> receivedIndices = new HashSet<ushort>();
        private readonly HashSet<string> receivedNames = new HashSet<string>();
        private uint? hashOfList;
        private DateTime lastValueTime = DateTime.MinValue;

        /// <summary>
        /// Downloads all the parameters: the autopilot ID and the hash of the list are asked first, and a set stored
        /// for that autopilot and still current is not downloaded again.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <param name="readFromVehicle">When true, no stored set is used and everything is read from the vehicle.</param>
        public void ReadAllParams(CancellationToken token, bool readFromVehicle = false)
        {
            // Without a connection the event is still raised below, so anything waiting on
            // AllParamsRead learns that the read has ended.
            MAVConnection mav = MainView.MavConnection;
            if (mav == null || !MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowError("UAV is not conencted.", "Connection error.");
                onAllParamsRead(EventArgs.Empty);
                return;
            }
            // Clears what an earlier run noted before the handler is attached, so old answers
            // cannot count for this read.
            ForgetReceivedValues();
            ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Visible", true);
            // Posting stays paused for the whole read; the finally block resumes it on every way
            // out, the early returns included.
            mav.StopMessagePosting(600);
            // Subscribed before any request is sent, so no answer goes unnoticed; it is
            // unsubscribed in finally.
            mav.OnParameterReceived += MavConnection_OnParameterReceived;
            try
            {
                bool armed = mav.CurrentState.IsVehicleArmed;
                // The wait for the ID is shorter while armed, at most 5 requests instead of 15.
                string autopilot = WaitForAutopilotId(mav, armed ? AutopilotIdWaitSecondsArmed : AutopilotIdWaitSecondsOnGround, token);
                // the set stored for the current autopilot, else one offered by GdStore
                StoredParameterSet stored = readFromVehicle || autopilot == null ? null : (StoredParameterSet.Load(autopilot) ?? SeldaTra.GdStore.TryGetParameterSet(autopilot));
                // Without an autopilot ID no set can be looked up or stored, so the hash is not
                // asked for.
                uint? hash = autopilot == null ? (uint?)null : ReadHashByName(mav, token);
                MainView.log.Info("Parameters: autopilot " + (autopilot ?? "unknown") + ", hash of the list " +
                                   (hash == null ? "not received" : hash.ToString()) + ", " + string.Format("count {0}, stored set {1}",
                                   mav.ParamsCount, stored == null ? "none" : string.Format("hash {0} count {1} of {2:yyyy-MM-dd HH:mm}", stored.Hash, stored.ParamCount, stored.StoredAt)));
                // up to date set: only the volatile values still come off the autopilot
                if (stored != null && hash != null && hash == stored.Hash && mav.ParamsCount == stored.ParamCount)
                {
                    // armed: the fixed list; on the ground: the parameters the descriptions mark as volatile
                    List<string> volatiles = armed ? new List<string>(VolatileParametersTorsaFenUses)
                                                   : VolatileParametersOfSet(stored, token);
                    // null means the descriptions were not ready. An empty list is different: the
                    // stored set is still used and nothing is read by name.
                    if (volatiles != null)
                    {
                        // The stored values go in before the volatile ones are read, so a name
                        // that gets no answer keeps its stored value, as the warning below
                        // reports.
                        stored.CopyInto(mav.ParamList);
                        List<string> notRead = ReadParametersByName(mav, volatiles, token);
                        mav.ParameterValuesFrom = ParameterValuesSource.StoredSet;
                        mav.ParameterValuesTime = stored.StoredAt;
                        Translate.MessageColorManager.AddMessage(string.Format("Parameters unchanged since {0:yyyy-MM-dd HH:mm}: taken from the stored set, ", stored.StoredAt) +
                                                                 string.Format("{0} values PX4 changes itself read from the UAV.", volatiles.Count - notRead.Count), "GCS", "", "DockMessages", false);
                        if (notRead.Count > 0)
                            Translate.MessageColorManager.AddMessage(string.Format("{0} values PX4 changes itself could not be read, the stored ones are shown: {1}.",
                                                                                   notRead.Count, string.Join(", ", notRead.Take(5))),
                                                                     "GCS", "Warning", "DockMessages", false);
                        // Returning here still runs finally, which raises AllParamsRead.
                        return;
                    }
                    // no descriptions of the current firmware: the volatile parameters are unknown
                    MainView.log.Info("Parameters: no descriptions of this firmware, so the volatile parameters are not known: full list.");
                }
                // Clears the names and hash noted so far, so the index count starts at zero and
                // the first list answer can be seen. The hash already read is kept in the local
                // variable.
                ForgetReceivedValues();
                if (!RequestListAndWaitForFirstValue(mav, token))
                {
                    Translate.MessageColorManager.AddMessage("No parameters received.", "GCS", "Warning", "DockMessages", false);
                    return;
                }
                // When the hash asked by name got no answer, one may come with the list. If
                // neither brings a hash, the set is not stored.
                hash = hash ?? HashOfList();
                WaitUntilListEnds(mav, token);
                AskForMissingValues(mav, token);
                List<ushort> missing = MissingIndices(mav);
                // An incomplete list is neither stored nor marked as coming from the vehicle.
                if (missing.Count > 0)
                {
                    Translate.MessageColorManager.AddMessage(string.Format("Not all parameters received: {0} of {1} missing.", missing.Count, mav.ParamsCount), "GCS", "Warning", "DockMessages", false);
                    return;
                }
                mav.ParameterValuesFrom = ParameterValuesSource.Vehicle;
                mav.ParameterValuesTime = DateTime.Now;
                Translate.MessageColorManager.AddMessage(string.Format("Downloaded {0} parameters.", mav.ParamsCount), "GCS", "", "DockMessages", false);
                // Stored only with both an ID and a hash, because a set without them could never
                // be matched later.
                if (autopilot != null && hash != null)
                {
                    StoredParameterSet fresh = StoredParameterSet.FromList(autopilot, hash.Value, mav.ParamsCount, mav.ParamList);
                    fresh.Save();
                    MainView.log.Info("Parameters: set stored for autopilot " + autopilot + ", hash " + hash.Value + ", " + fresh.Parameters.Count + " values.");
                    SeldaTra.GdStore.OfferParameterSet(fresh);
                }
            }
            catch (Exception ex)
            {
                MainView.log.Error("Reading the parameters failed: ", ex);
                Translate.MessageColorManager.AddMessage("Reading the parameters failed.", "GCS", "Warning", "DockMessages", false);
            }
            finally
            {
                mav.OnParameterReceived -= MavConnection_OnParameterReceived;
                mav.ResumeMessagePosting();
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Visible", false);
                onAllParamsRead(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the autopilot for its version message once a second until its hardware ID is known or the wait is
        /// over; null when none came.
        /// </summary>
        private string WaitForAutopilotId(MAVConnection mav, int waitSeconds, CancellationToken token)
        {
            // At most waitSeconds requests, for example 15 on the ground. The loop ends as soon as
            // the ID is set.
            for (int second = 0; second < waitSeconds && mav.AutopilotHardwareId == null; second++)
            {
                if (token.IsCancellationRequested || !MainView.GetInstance().IsConnected)
                    break;
                // 148: AUTOPILOT_VERSION
                mav.DoCommandFast(MavLinkNet.MavCmd.RequestMessage, 148, 0, 0, 0, 0, 0, 0);
                Thread.Sleep(1000);
            }
            return mav.AutopilotHardwareId;
        }

        /// <summary>
        /// The hash of the list, asked by name a few times so one lost packet is not the end of it; null when no
        /// answer comes.
        /// </summary>
        private uint? ReadHashByName(MAVConnection mav, CancellationToken token)
        {
            for (int trying = 0; trying < HashRequestTries; trying++)
            {
                // Each try resends the request and waits up to 3 s, so the worst case is 5 × 3 =
                // 15 s.
                mav.RequestParamByName("_HASH_CHECK");
                DateTime started = DateTime.Now;
                while ((DateTime.Now - started).TotalSeconds < HashAnswerWaitSeconds)
                {
                    if (token.IsCancellationRequested || !MainView.GetInstance().IsConnected)
                        return null;
                    // The handler sets the hash on the connection's thread, so it is read under
                    // the lock.
                    if (HashOfList() != null)
                        return HashOfList();
                    Thread.Sleep(50);
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the list request until the first value arrives; false when nothing comes at all.
        /// </summary>
        private bool RequestListAndWaitForFirstValue(MAVConnection mav, CancellationToken token)
        {
            for (int trying = 0; trying < ListRequestTries; trying++)
            {
                // Worst case 5 tries × 5 s = 25 s without any value.
                mav.RequestParamList();
                DateTime askedAt = DateTime.Now;
                while ((DateTime.Now - askedAt).TotalSeconds < FirstAnswerWaitSeconds)
                {
                    if (token.IsCancellationRequested || !MainView.GetInstance().IsConnected)
                        return false;
                    // The hash answer does not count here, because the handler never adds it to
                    // the indices.
                    if (ReceivedIndexCount() > 0)
                        return true;
                    Thread.Sleep(100);
                }
            }
            return false;
        }

        /// <summary>
        /// The list ends when all of its parameters are received, or when none has come for a while since the last
        /// value.
        /// </summary>
        private void WaitUntilListEnds(MAVConnection mav, CancellationToken token)
        {
            while (!token.IsCancellationRequested && MainView.GetInstance().IsConnected)
            {
                ShowProgress(mav);
                // Complete when every index from 0 up to ParamsCount − 1 has arrived.
                if (MissingIndices(mav).Count == 0)
                    return;
                // Called only after a first value has arrived. Before that lastValueTime is
                // MinValue and this would end at once.
                if ((DateTime.Now - LastValueTime()).TotalSeconds > ListSilenceSeconds)
                    return;
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The values still missing are asked by index, in bursts, each burst waiting until all of its values are
        /// answered or the answer wait is over.
        /// </summary>
        private void AskForMissingValues(MAVConnection mav, CancellationToken token)
        {
            // Up to 5 rounds. Each round works out the missing list again, so values that were
            // answered late are not asked for twice.
            for (int round = 1; round <= MissingValueRounds; round++)
            {
                List<ushort> missing = MissingIndices(mav);
                if (missing.Count == 0)
                    return;
                MainView.log.Info(string.Format("Parameters: {0} values missing, asking by index (round {1}).", missing.Count, round));
                // Example: 23 missing values go out in bursts of 10, 10 and 3, each burst waiting
                // up to 1.5 s.
                for (int offset = 0; offset < missing.Count; offset += RequestsPerBurst)
                {
                    if (token.IsCancellationRequested || !MainView.GetInstance().IsConnected)
                        return;
                    List<ushort> burst = missing.Skip(offset).Take(RequestsPerBurst).ToList();
                    foreach (ushort index in burst)
                        mav.RequestParamByIndex(index);
                    DateTime answeredAt = DateTime.Now;
                    // The wait ends early once every index of the burst has arrived.
                    while ((DateTime.Now - answeredAt).TotalSeconds < BurstAnswerWaitSeconds
                            && !AllReceived(burst))
                    {
                        Thread.Sleep(50);
                    }
                    ShowProgress(mav);
                }
            }
        }

        /// <summary>
        /// The stored parameters whose description marks them as volatile. null when the descriptions of the
        /// current firmware are not available – then everything is read.
        /// </summary>
        private List<string> VolatileParametersOfSet(StoredParameterSet storedSet, CancellationToken token)
        {
            // A cancelled token makes Wait throw OperationCanceledException, which the catch in
            // ReadAllParams handles.
            VehicleMetadata.ParameterDescriptionsFile.LookForIt().Wait(token);
            if (VehicleMetadata.ParameterDescriptionsFile.Status != VehicleMetadataFile.State.Ready)
                return null;
            Dictionary<string, ParameterDescriptions.Description> descriptions = ParameterDescriptions.All();
            // A parameter with no description counts as not volatile and keeps its stored value.
            return storedSet.Parameters.Where(stored =>
                    descriptions.TryGetValue(stored.Name, out ParameterDescriptions.Description description) && description.Volatile)
                .Select(stored => stored.Name).ToList();
        }

        /// <summary>
        /// Reads the given parameters by name, in bursts with an answer wait each, for a few rounds. Returns the
        /// names that got no answer.
        /// </summary>
        private List<string> ReadParametersByName(MAVConnection mav, List<string> names, CancellationToken token)
        {
            lock (receivedLock)
            {
                // Only these names are forgotten, so an earlier answer to one of them cannot pass
                // for this read's answer.
                foreach (string name in names)
                    receivedNames.Remove(name);
            }
            for (int round = 1; round <= MissingValueRounds; round++)
            {
                List<string> missing = NamesNotReceived(names);
                if (missing.Count == 0)
                    return new List<string>();
                for (int offset = 0; offset < missing.Count; offset += RequestsPerBurst)
                {
                    // On cancellation or disconnection, the names still unanswered are returned.
                    if (token.IsCancellationRequested || !MainView.GetInstance().IsConnected)
                        return NamesNotReceived(names);
                    List<string> burst = missing.Skip(offset).Take(RequestsPerBurst).ToList();
                    foreach (string name in burst)
                        mav.RequestParamByName(name);
                    DateTime askedAt = DateTime.Now;
                    while ((DateTime.Now - askedAt).TotalSeconds < BurstAnswerWaitSeconds
                            && NamesNotReceived(burst).Count > 0)
                    {
                        Thread.Sleep(50);
                    }
                }
            }
            return NamesNotReceived(names);
        }

        /// <summary>
        /// Names of the list not yet answered, taken under the lock as a copy.
        /// </summary>
        private List<string> NamesNotReceived(List<string> names)
        {
            lock (receivedLock)
            {
                return names.Where(name => !receivedNames.Contains(name)).ToList();
            }
        }

        private void ForgetReceivedValues()
        {
            lock (receivedLock)
            {
                receivedIndices.Clear();
                receivedNames.Clear();
                hashOfList = null;
                lastValueTime = DateTime.MinValue;
            }
        }

        private List<ushort> MissingIndices(MAVConnection mav)
        {
            List<ushort> missing = new List<ushort>();
            lock (receivedLock)
            {
                for (int i = 0; i < mav.ParamsCount; i++)
                {
                    if (!receivedIndices.Contains((ushort)i))
                        missing.Add((ushort)i);
                }
            }
            return missing;
        }

        private bool AllReceived(List<ushort> indices)
        {
            lock (receivedLock)
            {
                return indices.All(index => receivedIndices.Contains(index));
            }
        }

        private int ReceivedIndexCount()
        {
            lock (receivedLock)
            {
                return receivedIndices.Count;
            }
        }

        private uint? HashOfList()
        {
            lock (receivedLock)
            {
                return hashOfList;
            }
        }

        private DateTime LastValueTime()
        {
            lock (receivedLock)
            {
                return lastValueTime;
            }
        }

        private void ShowProgress(MAVConnection mav)
        {
            // Before the count is known, the division below would be by zero.
            if (mav.ParamsCount == 0)
                return;
            // Example: 250 of 1000 received gives 25. Min keeps the value at 100 when more indices
            // arrive than the count.
            int progress = Math.Min(100, ReceivedIndexCount() * 100 / (int)mav.ParamsCount);
            ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Value", progress);
        }

        /// <summary>
        /// Notes the index and name of each received value. The hash answer is recognised by its name and carries
        /// the hash of the list in its first four bytes.
        /// </summary>
        private void MavConnection_OnParameterReceived(object sender, MAVLinkParam param)
        {
            lock (receivedLock)
            {
                // Every answer, the hash included, moves the silence timer forward, so
                // WaitUntilListEnds keeps waiting while anything arrives.
                lastValueTime = DateTime.Now;
                if (param.Name == "_HASH_CHECK")
                {
                    // Kept apart from the indices and names, so the hash answer never counts
                    // toward the list. BitConverter reads the bytes in the machine's byte order.
                    hashOfList = BitConverter.ToUInt32(param.data, 0);
                    return;
                }
                receivedIndices.Add(param.ParamIndex);
                receivedNames.Add(param.Name);
            }
        }
    }
}
