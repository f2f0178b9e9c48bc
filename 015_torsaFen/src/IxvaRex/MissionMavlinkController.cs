/*
 * Runs MAVLink mission transfers with a vehicle over a MAVConnection: it can download the plan of
 * a given mission type or upload a list of items. Each transaction subscribes to incoming packets
 * and sends its opening message. It then advances only on replies whose message type and mission
 * type match and that arrive while expectedAck names them. A one-shot timer, restarted after each
 * send, drives resends when the vehicle goes quiet. FinishTransaction is where transactions end:
 * it unsubscribes, stops the timer, clears the pending index lists and passes the result to the
 * read or write callback. All progress lives in shared fields that each new call overwrites, so
 * one transaction is tracked at a time.
 */
using MavLinkNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Timer = System.Timers.Timer;
using Utilities;
using static MavLinkNet.MavParamType;



namespace torsaFen.IxvaRex
{
    public class MissionMavlinkController 
    {
        /// <summary>
        /// Receives human-readable status and error text through PostToMessages.
        /// </summary>
        public EventHandler<string> OnMessagePosted;
        public EventHandler<int> OnProgressReport; //progress Percent

        /// <summary>
        /// Names the reply currently awaited. Handlers compare incoming messages against
        /// expectedAck and drop any that arrive in another state, and StartAckTimeout picks the
        /// timeout length from this value.
        /// </summary>
        private enum AckType
        {
            AckNone,

            /// Waiting for MISSION_COUNT
            AckMissionCount,

            /// Waiting for MISSION_ITEM
            AckMissionItem,

            /// Waiting for  MISSION_REQUEST
            AckMissionRequest,

            /// Waiting for MISSION_ACK after MISSION_CLEAR_ALL
            AckMissionClearAll,

            /// Waiting for MISSION_ACK after sending single guided item
            AckGuidedItem,
        }

        /// <summary>
        /// Lets FinishTransaction choose which callback to run. Only TransactionRead and
        /// TransactionWrite lead to a callback.
        /// </summary>
        private enum TransactionType
        {
            TransactionNone,
            TransactionRead,
            TransactionWrite,
            TransactionRemoveAll,
        }

        private AckType expectedAck;
        private TransactionType transactionInProgress;
        private MavMissionType planType;

        private const int retryTimeoutMillisecondsMin = 300;  /// Amount of time to wait for ack before retrying
        private const int retryTimeoutMillisecondsMax = 2000;  /// Amount of time to wait for ack before retrying

        private const int ackTimeoutMilliseconds = 3500;    /// Amount of time to wait for non ack retry
        /// <summary>
        /// A stalled step fails once retryCount exceeds this value at a timeout. The check runs
        /// before the increment, so there are 36 resends after the first send.
        /// </summary>
        private const int maxRetryCount = 35;
        private int retryCount;
        private Timer ackTimeoutTimer;
        /// <summary>
        /// Adaptive timeout for item reads. It starts at the maximum and HandleMissionItem reshapes
        /// it after each item received.
        /// </summary>
        private int retryTimeoutMilliseconds = retryTimeoutMillisecondsMax;
        private const double maxMissionItemSendIntervalMin_mS = 30;
        private const double maxMissionItemSendIntervalMax_mS = 3000;
        /// <summary>
        /// Minimum gap before an item the vehicle requests again during upload is resent.
        /// HandleMissionRequest smooths it from observed request gaps, within the 30 to 3000 ms
        /// bounds.
        /// </summary>
        private double maxMissionItemSendInterval_mS = 50;  

        private MAVConnection connection;
        /// <summary>
        /// Pending sequence numbers. They are filled in ascending order and only ever removed, so
        /// they stay ascending, and the first element is the next one requested during a read.
        /// </summary>
        private List<int> itemIndicesToRead;
        private List<int> itemIndicesToWrite;
        /// <summary>
        /// writeMissionItems is indexed directly by the sequence number the vehicle requests, so
        /// slot n must hold item n.
        /// </summary>
        private Locationwp[] writeMissionItems;
        private Locationwp[] missionItems;
        private Action<bool, Locationwp[]> onReadFinishCallback;
        private Action<bool,int> onWriteFinishCallback;
        private int missionItemCountToRead;
        /// <summary>
        /// Last sequence the vehicle requested during upload, used by ReportString in its error
        /// text. It is -1 before any request arrives.
        /// </summary>
        private int lastMissionRequest;
        private int missionItemRequestRetryCount;
        /// <summary>
        /// missionItemRequestLast marks the last item sent. missionItemTransferedLast marks the
        /// last item received during download. missionItemUploadedLast marks the last first-time
        /// request seen during upload.
        /// </summary>
        DateTime missionItemRequestLast = DateTime.MinValue;
        DateTime missionItemTransferedLast = DateTime.MinValue;
        DateTime missionItemUploadedLast = DateTime.MinValue;
        DateTime missionUploadStart = DateTime.MinValue;
        DateTime missionDownloadStart = DateTime.MinValue;

    
        void PostToMessages(string message)
        {
            // Copies the delegate to a local first, so an unsubscribe between the null check and
            // the call cannot null it.
            var copyEvent = this.OnMessagePosted;

            if (copyEvent != null)
            {
                copyEvent(this, message);
            }
        }

        public MissionMavlinkController(MAVConnection connection)
        {
            this.connection = connection;

            // A single one-shot timer (AutoReset false) serves every step: each send restarts it
            // through StartAckTimeout, and Elapsed calls AckTimeout. No SynchronizingObject is
            // set, so Elapsed runs on a thread-pool thread, and timeout handling and callbacks can
            // run on a different thread from packet handling.
            this.ackTimeoutTimer = new Timer
            {
                Enabled = false,
            };

            this.ackTimeoutTimer.Elapsed += AckTimeout;
            this.ackTimeoutTimer.AutoReset = false;

        }

        public MavMissionResult LastMissionResult { get; private set; }

        /// <summary>
        /// Starts a download. It resets retries and the item array, marks a read, and subscribes
        /// before sending the list request so the count reply is not missed. It also stamps the
        /// transfer clock that times the first item.
        /// </summary>
        public void LoadFromVehicle(MavMissionType planType, Action<bool, Locationwp[]> onReadFinishCallback)
        {
            this.planType = planType;
            this.retryCount = 0;
            this.onReadFinishCallback = onReadFinishCallback;

            this.missionItems = new Locationwp[0];

            SetTransactionInProgress(TransactionType.TransactionRead);
            ConnectToMavlink();
            this.missionItemTransferedLast = DateTime.Now;
            this.missionDownloadStart = DateTime.Now;
            RequestList();
        }

        public void WriteMissionItems(MavMissionType planType, List<Locationwp> missionItems, Action<bool, int> onWriteFinishCallback, 
                                bool skipFirstItem = false)
        {
            this.planType = planType;
            this.onWriteFinishCallback = onWriteFinishCallback;

            // With skipFirstItem, index 0 is dropped and each remaining sequence number is lowered
            // by one. For example, five items give a four-slot array, and the item at index 3
            // lands in slot 2 with its sequence reduced by one.
            var firstItem = skipFirstItem ? 1 : 0;

            this.writeMissionItems = new Locationwp[missionItems.Count - firstItem];

            // Make sure we don't send the home position
            for (var i = firstItem; i < missionItems.Count();i++)
            {
                var item = missionItems[i];
                if (skipFirstItem)
                {
                    item.SetSequenceNumber((ushort)(item.SequenceNumber() - 1));
                }
                this.writeMissionItems[i - firstItem] = item;
            }

            missionUploadStart = DateTime.Now;
            PostToMessages($"Starting upload of {this.writeMissionItems.Count()} {planType} items");
            // Queues every index, subscribes and sends the count that opens the upload.
            WriteMissionItemsWorker();
        }

        private void ConnectToMavlink()
        {
            if (this.connection == null)
            {
                return;
            }

            // Must be paired with DisconnectFromMavlink, because each += adds one more handler
            // invocation per packet.
            this.connection.OnPacketReceived += HandlePacketReceived;
        }

        private void DisconnectFromMavlink()
        {
            if (this.connection == null)
            {
                return;
            }

            this.connection.OnPacketReceived -= HandlePacketReceived;
        }

        private void HandlePacketReceived(object sender, MavLinkPacketBase packet)
        {
            // Dispatches by message id. Each handler checks the concrete message type itself, and
            // ids not listed are ignored.
            UasMessage m = packet.Message ;

            switch (m.MessageId)
            {
                case 44:
                    HandleMissionCount(m);
                    break;
                case 39:
                case 73:
                    HandleMissionItem(m);
                    break;
                case 40:
                case 51:
                    HandleMissionRequest(m);
                    break;
                case 47:
                    HandleMissionAck(m);
                    break;

            }
        }

        private void HandleMissionCount(UasMessage m)

        {
            // Ignored unless it is a count for the active plan type that arrives while a count is
            // awaited, so a stray or late count does not restart the download.
            if (!(m is UasMissionCount))
            {
                return;
            }

            var count = m as UasMissionCount;

            if (count.MissionType != this.planType)
            {
                return;
            }
            if (this.expectedAck != AckType.AckMissionCount)
            {
                return;
            }

            this.retryCount = 0;

            // An empty plan finishes at once: an accepted ack is sent and the callback gets the
            // empty item array.
            if (count.Count == 0)
            {
                this.ReadTransactionComplete();
                return;
            }

            PostToMessages($"Starting download of {count.Count} {planType} items");

            // Queues every index from 0 to Count-1. For example, Count 3 queues 0, 1 and 2, and
            // RequestNextMissionItem asks for 0 first.
            for (var i = 0; i < count.Count; i++)
            {
                this.itemIndicesToRead.Add(i);
            }

            missionItemCountToRead = count.Count;
            this.missionItems = new Locationwp[missionItemCountToRead];

            this.RequestNextMissionItem();
        }

        void HandleMissionItem(UasMessage m)
        {
            // Both message forms are converted before the state check. The int form carries
            // latitude and longitude scaled by 1e7, so 471234567 becomes 47.1234567, while the
            // float form carries degrees directly.
            var item = new Locationwp();
            int seq = -1;

            if (m is UasMissionItemInt)
            {
                var missionItem = m as UasMissionItemInt;

                // For the mission plan type, an item's MissionType field is not checked. Other
                // plan types must match exactly.
                if ((this.planType != MavMissionType.MavMissionTypeMission) && (missionItem.MissionType != this.planType))
                {
                    return;
                }

                item.frame = (byte)missionItem.Frame;
                item.id = (ushort)missionItem.Command;
                item.p1 = missionItem.Param1;
                item.p2 = missionItem.Param2;
                item.p3 = missionItem.Param3;
                item.p4 = missionItem.Param4;
                item.alt = missionItem.Z;
                item.lat = missionItem.X / 1e7;
                item.lng = missionItem.Y / 1e7;
                seq = missionItem.Seq;
            }
            else if (m is UasMissionItem)
            {
                var missionItem = (UasMissionItem)m;

                if ((this.planType != MavMissionType.MavMissionTypeMission) && (missionItem.MissionType != this.planType))
                {
                    return;
                }

                item.frame = (byte)missionItem.Frame;
                item.id = (ushort)missionItem.Command;
                item.p1 = missionItem.Param1;
                item.p2 = missionItem.Param2;
                item.p3 = missionItem.Param3;
                item.p4 = missionItem.Param4;
                item.alt = missionItem.Z;
                item.lat = missionItem.X;
                item.lng = missionItem.Y;
                seq = missionItem.Seq;
            }

            if (this.expectedAck != AckType.AckMissionItem)
            {
                return;
            }

            // Only a still-pending sequence is stored. A duplicate or unexpected one just restarts
            // the item timeout, which leaves the next request to the timer.
            if (this.itemIndicesToRead.Contains(seq))
            {
                this.itemIndicesToRead.Remove(seq);
                this.missionItems[seq] = item;
                // Progress is seq*100/count, so seq 3 of 8 gives 37.
                var progress = seq * 100 / missionItemCountToRead;
                OnProgressReport?.Invoke(this, (progress > 100) ? 100 : progress);
                double missionItemTransferTime_mS = (DateTime.Now - missionItemTransferedLast).TotalMilliseconds;

                // Sets the read timeout to half its old value plus half of 1.5 times the latest
                // gap, then clamps it to 300 to 2000 ms. For example, 2000 ms with a 400 ms gap
                // gives 1000 + 300 = 1300 ms.
                retryTimeoutMilliseconds = (int)(retryTimeoutMilliseconds * 0.5 + (missionItemTransferTime_mS *1.5) * 0.5);
                retryTimeoutMilliseconds = Math.Min(retryTimeoutMillisecondsMax, retryTimeoutMilliseconds);
                retryTimeoutMilliseconds = Math.Max(retryTimeoutMillisecondsMin, retryTimeoutMilliseconds);

                missionItemTransferedLast = DateTime.Now;
            }
            else
            {
                StartAckTimeout(AckType.AckMissionItem);
                return;
            }

            // A received item resets retries, so the retry limit applies to each item separately.
            this.retryCount = 0;

            // The download is complete when no pending index remains, whatever order the items
            // arrived in.
            if (this.itemIndicesToRead.Count() == 0)
            {
                this.ReadTransactionComplete();
                return;
            }

            this.RequestNextMissionItem();
        }

        void HandleMissionRequest(UasMessage m)
        {
            // type and seq start at their type maxima until a request is parsed.
            MavMissionType type = (MavMissionType)255;
            ushort seq = 65535;
            bool request_int = false;

            if (m is MavLinkNet.UasMissionRequestInt)
            {
                var missionRequest = (m as MavLinkNet.UasMissionRequestInt);
                type = missionRequest.MissionType;
                seq = missionRequest.Seq;
                request_int = true;
            }
            else if (m is MavLinkNet.UasMissionRequest)
            {
                var missionRequest = (m as MavLinkNet.UasMissionRequest);
                type = missionRequest.MissionType;
                seq = missionRequest.Seq;
                request_int = false;
            }

            if ((this.planType!= MavMissionType.MavMissionTypeMission) && (type != this.planType))
            {
                return;
            }

            if (this.expectedAck != AckType.AckMissionRequest)
            {
                return;
            }

            // A sequence beyond the upload array fails the whole write; with 4 items, seq 4 fails.
            if (seq > this.writeMissionItems.Count() - 1)
            {
                PostToMessages($"Vehicle requested item outside range, count:request {writeMissionItems.Count()}:{seq}. Send to Vehicle failed.");
                FinishTransaction(false);
                return;
            }

            bool skipSend = false;

            this.lastMissionRequest = seq;
            // A first-time request removes its index, updates the resend interval and reports
            // progress.
            if (itemIndicesToWrite.Contains(seq))
            {
                itemIndicesToWrite.Remove(seq);
                double missionItemUploadRate = (DateTime.Now - missionItemUploadedLast).TotalMilliseconds;

                // Smoothed like the read timeout: half the old interval plus half of 1.5 times the
                // gap since the previous first-time request, clamped to 30 to 3000 ms. For
                // example, 50 ms with a 200 ms gap gives 25 + 150 = 175 ms.
                maxMissionItemSendInterval_mS = maxMissionItemSendInterval_mS * 0.5 + (missionItemUploadRate * 1.5) * 0.5;
                maxMissionItemSendInterval_mS = Math.Max(maxMissionItemSendIntervalMin_mS, maxMissionItemSendInterval_mS);
                maxMissionItemSendInterval_mS = Math.Min(maxMissionItemSendIntervalMax_mS, maxMissionItemSendInterval_mS);
                missionItemRequestRetryCount = 0;
                var progress = seq * 100 / writeMissionItems.Count();

                OnProgressReport?.Invoke(this, (progress > 100) ? 100 : progress);
                missionItemUploadedLast = DateTime.Now;
            }
            else
            {
                // A repeated request is answered only if at least the interval has passed since
                // the last send; a sooner repeat is dropped. Only answered repeats increase
                // missionItemRequestRetryCount.
                var sendInterval_mS = (DateTime.Now - missionItemRequestLast).TotalMilliseconds;
                if (sendInterval_mS < maxMissionItemSendInterval_mS)
                {
                    skipSend = true;
                }
                else
                {
                    missionItemRequestRetryCount++;
                }
            }

            var item = this.writeMissionItems[seq];

            if (!skipSend)
            {
                // The reply takes the form of the request. An int request gets coordinates
                // multiplied by 1e7 and truncated to int; a plain request gets them as floats.
                // Every item is sent with Current 0 and Autocontinue 1.
                switch (this.planType)
                {
                    default:
                        if (request_int)
                        {
                            var missionItem = new UasMissionItemInt
                            {
                                TargetSystem = connection.SystemId,
                                TargetComponent = connection.ComponentId,
                                MissionType = planType,
                                Seq = seq,
                                Frame = (MavLinkNet.MavFrame)item.frame,
                                Command = (MavCmd)item.id,
                                Current = 0,
                                Autocontinue = 1,
                                X = (int)(item.lat* 1e7),
                                Y = (int)(item.lng* 1e7),
                                Z = item.alt,
                                Param1 = item.p1,
                                Param2 = item.p2,
                                Param3 = item.p3,
                                Param4 = item.p4,
                            };


                            connection.SendMessage(missionItem);
                        }
                        else
                        {
                            var missionItem = new UasMissionItem
                            {
                                TargetSystem = connection.SystemId,
                                TargetComponent = connection.ComponentId,
                                MissionType = planType,
                                Seq = seq,
                                Frame = (MavFrame)item.frame,
                                Command = (MavCmd)item.id,
                                Current = 0,
                                Autocontinue = 1,
                                X = (float)item.lat,
                                Y = (float)item.lng,
                                Z = item.alt,
                                Param1 = item.p1,
                                Param2 = item.p2,
                                Param3 = item.p3,
                                Param4 = item.p4,
                            };


                            connection.SendMessage(missionItem);
                        }
                        missionItemRequestLast = DateTime.Now;
                        break;
                }
            }
                // The timeout restarts on every request, even a skipped one, so a vehicle that
                // keeps requesting keeps the upload alive.
                StartAckTimeout(AckType.AckMissionRequest);
        }

        void HandleMissionAck(UasMessage m)
        {
            var ack = m as UasMissionAck;

            if (ack.MissionType != this.planType) 
            {
                return;
            }

            var expectedAck = this.expectedAck;
            // Any ack for the plan type is recorded here, whatever state the controller is in.
            LastMissionResult = ack.Type;

            switch (expectedAck)
            {

                // During a read, an ack received in place of a count or an item ends the download
                // as failed.
                case AckType.AckMissionCount:
                    this.FinishTransaction(false);
                    break;
                case AckType.AckMissionItem:
                    this.FinishTransaction(false);
                    break;
                case AckType.AckMissionRequest:
                    if (ack.Type == MavMissionResult.MavMissionAccepted)
                    {
                        // Acceptance counts as success only if every item was requested first; an
                        // acceptance that comes earlier still fails the upload.
                        if (itemIndicesToWrite.Count() == 0)
                        {
                            this.FinishTransaction(true);
                        }
                        else
                        {
                            PostToMessages("Upload mission error");

                            this.FinishTransaction(false);
                        }
                        break;
                    }
                    else
                    {
                        ReportString(ack.Type);
                    }
                    this.FinishTransaction(false);
                    break;
                case AckType.AckMissionClearAll:
                    if (ack.Type != MavMissionResult.MavMissionAccepted)
                    {
                        PostToMessages("Vehicle remove all failed.");
                    }
                    // The outcome follows directly from whether the vehicle accepted.
                    this.FinishTransaction(ack.Type == MavMissionResult.MavMissionAccepted);
                    break;
                case AckType.AckGuidedItem:
                    if (ack.Type == MavMissionResult.MavMissionAccepted)
                    {
                        this.FinishTransaction(true);
                    }
                    else
                    {
                        PostToMessages("Vehicle returned error. Vehicle did not accept guided item.");
                        this.FinishTransaction(false);
                    }
                    break;
            }
        }
        private void RequestList()
        {
            if (this.connection != null)
            {
                // Each call, including each retry, replaces itemIndicesToRead with an empty list
                // before asking for the count. With no connection, nothing is sent and no timeout
                // starts.
                this.itemIndicesToRead = new List<int>();
                var requestList = new UasMissionRequestList
                {
                    TargetSystem = this.connection.SystemId,
                    TargetComponent = this.connection.ComponentId,
                    MissionType = planType,
                };

                connection.SendMessage(requestList);
                StartAckTimeout(AckType.AckMissionCount);
            }
        }

        private void RequestNextMissionItem()
        {
            // Asks for the lowest pending sequence, so items are fetched in order and a timed-out
            // item is requested again.
            if (this.itemIndicesToRead.Count() == 0)
            {
                return;
            }

            if (this.connection != null)
            {
                var requestItem = new UasMissionRequest()
                {
                    TargetSystem = this.connection.SystemId,
                    TargetComponent = this.connection.ComponentId,
                    Seq = (ushort)this.itemIndicesToRead[0],
                    MissionType =  planType,
                };

                connection.SendMessage(requestItem);

                StartAckTimeout(AckType.AckMissionItem);
            }
        }

        private void WriteMissionItemsWorker()
        {
            // -1 marks that no item has been requested yet. Every index is queued so that
            // completion can be detected by an empty list.
            this.lastMissionRequest = -1;
            this.itemIndicesToWrite = new List<int>();
            for (var i = 0; i < this.writeMissionItems.Length; i++)
            {
                this.itemIndicesToWrite.Add(i);
            }

            this.retryCount = 0;

            SetTransactionInProgress(TransactionType.TransactionWrite);
            ConnectToMavlink();
            WriteMissionCount();
        }

        private void WriteMissionCount()
        {
            if (this.connection != null)
            {
                var missionCount = new UasMissionCount
                {
                    TargetSystem = this.connection.SystemId,
                    TargetComponent = this.connection.ComponentId,
                    MissionType = planType,
                    Count = (ushort)this.writeMissionItems.Count(),
                };
                // Stamps the upload clock here, so the gap for the first request is measured from
                // the count send.
                missionItemUploadedLast = DateTime.Now;

                connection.SendMessage(missionCount);

                // A count of zero is sent and treated as success at once, without waiting for any
                // reply.
                if ((int)missionCount.Count == 0)
                {
                    FinishTransaction(true);
                    return;
                }

                StartAckTimeout(AckType.AckMissionRequest);
            }
        }

        private void RemoveAllWorker()
        {
        }

        private void StartAckTimeout(AckType ack)
        {
            // Only item reads use the adaptive timeout; every other wait uses the fixed
            // ackTimeoutMilliseconds.
            switch (ack)
            {
                case AckType.AckMissionItem:
                    ackTimeoutTimer.Interval = this.retryTimeoutMilliseconds;
                    break;
                case AckType.AckNone:
                case AckType.AckMissionCount:
                case AckType.AckMissionRequest:
                case AckType.AckMissionClearAll:
                case AckType.AckGuidedItem:
                    ackTimeoutTimer.Interval = ackTimeoutMilliseconds;
                    break;
            }

            // expectedAck is set before the timer starts, so a reply that arrives right after the
            // send is matched.
            this.expectedAck = ack;
            this.ackTimeoutTimer.Start();
        }

        private void AckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {

            // A timeout that fires after a reply cleared the wait state does nothing.
            if (this.expectedAck == AckType.AckNone)
            {
                return;
            }

            switch (this.expectedAck)
            {
                case AckType.AckNone:
                    this.PostToMessages("Internal error occurred during Mission Item communication: ackTimeOut: expectedAck == AckNone");
                    return;

                case AckType.AckMissionCount:
                    if (this.retryCount > maxRetryCount)
                    {
                        this.PostToMessages("Mission request list failed, maximum retries exceeded.");
                        this.FinishTransaction(false);
                        return;
                    }
                    this.retryCount++;
                    this.RequestList();
                    break;

                case AckType.AckMissionItem:
                    if (this.retryCount > maxRetryCount)
                    {
                        this.PostToMessages($"Mission read failed, maximum retries exceeded. Retry: {retryCount}");
                        this.FinishTransaction(false);
                        return;
                    }
                    this.retryCount++;
                    this.RequestNextMissionItem();
                    break;

                case AckType.AckMissionRequest:

                    // No pending items means every item was requested but the final ack never
                    // came.
                    if (this.itemIndicesToWrite.Count() == 0)
                    {
                        PostToMessages("Mission write failed, vehicle failed to send final ack.");
                        this.FinishTransaction(false);
                    }
                    else if (this.itemIndicesToWrite[0] == 0)
                    {
                        // Reaching this branch means item 0 is still first in the pending list, so
                        // it has not been requested yet and the count is resent.
                        if (this.retryCount > maxRetryCount)
                        {
                            PostToMessages("Mission write mission count failed, maximum retries exceeded.");
                            this.FinishTransaction(false);
                            return;
                        }
                        this.retryCount++;
                        this.WriteMissionCount();
                    }
                    else
                    {
                        // Once the vehicle has requested some items and then goes silent, the
                        // upload fails without a retry.
                        this.PostToMessages("Vehicle did not request all items from ground station.");
                        expectedAck = AckType.AckNone;
                        this.FinishTransaction(false);
                    }
                    break;

                case AckType.AckMissionClearAll:
                    if (this.retryCount > maxRetryCount)
                    {
                        this.PostToMessages("Mission remove all, maximum retries exceeded.");
                        this.FinishTransaction(false);
                        return;
                    }
                    this.retryCount++;
                    this.RemoveAllWorker();
                    break;
                case AckType.AckGuidedItem:
                default:
                    expectedAck = AckType.AckNone;
                    this.FinishTransaction(false);
                    break;
            }
        }

        private void SetTransactionInProgress(TransactionType value)
        {
            if (this.transactionInProgress != value)
            {
                this.transactionInProgress = value;
            }
        }

        private void FinishTransaction(bool success)
        {
            // Unsubscribing and stopping the timer come first, so this controller stops handling
            // packets and cancels the pending timeout before any callback runs. The transaction
            // type is read before it is reset, so the right callback is chosen.
            this.DisconnectFromMavlink();

            this.ackTimeoutTimer.Stop();

            if (this.itemIndicesToRead != null)
            {
                this.itemIndicesToRead.Clear();
            }

            if (this.itemIndicesToWrite != null)
            {
                this.itemIndicesToWrite.Clear();
            }

            var transactionType = this.transactionInProgress;

            SetTransactionInProgress(TransactionType.TransactionNone);

            switch (transactionType)
            {
                case TransactionType.TransactionRead:
                    if (success)
                    {
                        PostToMessages("Finished download");
                        if (this.onReadFinishCallback != null)
                        {
                            this.onReadFinishCallback(success, this.missionItems);
                        }
                    }
                    else
                    {
                        PostToMessages("Download failed");
                        if (this.onReadFinishCallback != null)
                        {
                            // A failed read passes an empty array rather than the items received
                            // so far.
                            this.onReadFinishCallback(success, new Locationwp[0]);
                        }
                    }
                    break;
                case TransactionType.TransactionWrite:
                    if (success)
                    {
                        if (this.onWriteFinishCallback != null)
                        {
                            // Both outcomes report the number of items offered for upload, not the
                            // number the vehicle requested.
                            this.onWriteFinishCallback(success, this.writeMissionItems.Count());
                        }
                    }
                    else
                    {
                        PostToMessages("Upload failed");
                        this.onWriteFinishCallback?.Invoke(success, this.writeMissionItems.Count());
                    }
                    break;
            }
        }

        private void ReadTransactionComplete()
        {
            // Sends an accepted ack for the downloaded plan before finishing; with no connection,
            // neither step happens.
            if (this.connection != null)
            {
                var missionAck = new UasMissionAck
                {
                    TargetSystem = this.connection.SystemId,
                    TargetComponent = this.connection.ComponentId,
                    MissionType = this.planType,
                    Type = MavMissionResult.MavMissionAccepted,
                };
                connection.SendMessage(missionAck);

                this.FinishTransaction(true);
            }

        }

        private void ReportString(MavMissionResult result)
        {
            // Maps rejection codes to text that names lastMissionRequest. Codes not listed fall
            // back to the enum name.
            string text = string.Empty;

            switch (result)
            {
                case MavMissionResult.MavMissionNoSpace:
                    text = $"Too many waypoints in {planType}. No space.";
                    break;
                case MavMissionResult.MavMissionUnsupportedFrame:
                    // Looks up the rejected item in writeMissionItems by lastMissionRequest to
                    // show its frame value.
                    text = $"Frame of waypoint {lastMissionRequest} unsupported {writeMissionItems[lastMissionRequest].frame}.";
                    break;
                case MavMissionResult.MavMissionUnsupported:
                    text = $"Waypoint {lastMissionRequest} unsupported.";
                    break;
                case MavMissionResult.MavMissionInvalidParam1:
                    text = $"Waypoint {lastMissionRequest} param1 is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam2:
                    text = $"Waypoint {lastMissionRequest} param2 is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam3:
                    text = $"Waypoint {lastMissionRequest} param3 is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam4:
                    text = $"Waypoint {lastMissionRequest} param4 is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam5Int:
                    text = $"Waypoint {lastMissionRequest} param5(x) is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam6Int:
                    text = $"Waypoint {lastMissionRequest} param6(y) is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidParam7:
                    text = $"Waypoint {lastMissionRequest} param7 is invalid.";
                    break;
                case MavMissionResult.MavMissionInvalidSequence:
                    text = $"Invalid sequence at waypoint {lastMissionRequest}.";
                    break;
            }

            if (string.IsNullOrEmpty(text))
            {
                PostToMessages($"Error: {result}");
                return;
            }

            PostToMessages($"Error: {text}");

        }
    }
}
