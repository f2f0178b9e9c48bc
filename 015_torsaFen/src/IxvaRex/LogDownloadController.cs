using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using MavLinkNet;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Controller class to handle the GCS's side of the MAVLink communication for
    /// retrieving Log Messages from the vehicle.
    /// </summary>
    public class LogDownloadController
    {
        enum AckType
        {
            AckNone,            ///< No ack currently expected
            AckLogEntry,        ///< Waiting for LOG_ENTRY message
            AckLogRead,         ///< Waiting for LOG_DATA messages
        };

        enum TransactionType
        {
            TransactionNone,
            TransactionLogRequestList,
            TransactionLogRead,
            TransactionLogReadMissingChunks,
        };

        public EventHandler<string> OnMessagePosted;      ///< Signals the UI to post some text

        public EventHandler<uint> OnProgressReport;

        const int MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN = 90;     ///< 90 is enough space for 1 MAVLink packet. Ardupilot now uses 200 byte packets
        const int retryTimeoutMilliseconds = 1050;              ///< Milliseconds between retries
        const int ackTimeoutMilliseconds = 1200;                ///< Milliseconds before we retry sending out request for more info
        const int maxRetryCount = 100;                          ///< Number of tries we attempt before giving up and reporting an error

        Timer ackTimeoutTimer;                  ///< Used to timeout communication retransmission is necessary
        MAVConnection connection;                         ///< MAVLink object to communicate with MAV

        AckType expectedAck = AckType.AckNone;              ///< Type of command we are currently waiting on ack for

        int retryCount = 0;                                     ///< Records number of retries attempted for the current ack
        Dictionary<ushort, UasLogEntry> logList;       // Dictionary where MAVLink log entry messages will go during retrieval

        Hashtable chunk_table;
        System.IO.FileStream ms;
        uint totalBytesDownloaded = 0;                      // Total bytes downloaded. Used for downloads report.

        uint offset = 0;                                    // Log download offset in bytes.
        ulong offset_request_end = 0;                       // The end of the chunk requested.
        uint logSize = 0;                                   // The size of the log.
        UInt16 logID = 0;                                   // The identifier of the log to retrieve
        UInt16 startIndex = 0;                              // Start Index of entries to request
        UInt16 endIndex = 0;                                // End Index of entries to request

        Action<bool, Dictionary<ushort, UasLogEntry>> onLogRequestCallback; // Returns the total result set of getting all the log messages. 
        Action<bool> onLogReadCallback;

        TransactionType transactionInProgress;

        private void PostToMessages(string message)
        {
            if (OnMessagePosted != null)
            {
                OnMessagePosted(this, message);
            }
        }
        
        public LogDownloadController(MAVConnection connection)
        {
            this.connection = connection;

            // The Elapsed handler runs on a timer thread, not on the thread that raises
            // OnPacketReceived.
            ackTimeoutTimer = new Timer
            {
                Enabled = false,
            };
            ackTimeoutTimer.Elapsed += AckTimeout;
            // One-shot timer. StartAckTimeout restarts it after every request and every accepted
            // data packet, so it fires only after a silence of one full interval.
            ackTimeoutTimer.AutoReset = false;  // Just wait for one timeout
        }

        /// <summary>
        /// Initiate a transfer transaction to retreive a list of Log Entries available on the UAS device 
        /// that match the given ids.
        /// 
        /// startIndex < endIndex defines a partial list of log entries. If this is the case the LOG_ENTRY messages will 
        /// be returned for log id startIndex to endIndex. Specify 0 for both startIndex & endIndex to retrieve all available log ids.
        /// 
        /// The onLogRequestCallback function provided will be triggered when all requested log entries have been retrieved.
        /// All log entries retrieved will be passed to this method.
        /// </summary>
        public void ReadLogListFromVehicle(Action<bool, Dictionary<ushort, UasLogEntry>> onLogRequestCallback, ushort startIndex = 0, ushort endIndex = 0xFFFF)
        {
            // Clear out the current list
            logList = new Dictionary<ushort, UasLogEntry>();
            this.onLogRequestCallback = onLogRequestCallback;

            SetTransactionInProgress(TransactionType.TransactionLogRequestList);
            ConnectToMavlink();

            retryCount = 0;
            RequestLogList(startIndex, endIndex);

        }
     
        /// <summary>
        /// Initiate a transfer of the requested log from the device. Once the complete log
        /// has been retrieved the provided success callback will be triggered.
        /// </summary>
        public void DownloadLogFromVehicle(Action<bool> onLogReadCallback, ushort logID, string fullPath, uint logSize = 0)
        {
            this.logID      = logID;
            this.logSize    = logSize;

            // Reset Hashtable
            chunk_table = new Hashtable();
            // Reset byte counter
            totalBytesDownloaded = 0;
            
            this.onLogReadCallback = onLogReadCallback;
            
            if(ms != null)
            {
                ms.Dispose();
                ms = null;
            }
            
            ms = new System.IO.FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);

            SetTransactionInProgress(TransactionType.TransactionLogRead);
            ConnectToMavlink();

            // Start an open-ended read from offset 0. With uint.MaxValue as the count, the end of
            // the stream is detected by a short packet rather than by reaching offset_request_end.
            RequestLogChunk(0, uint.MaxValue);
        }

        public void EraseAll()
        {
            if (connection != null)
            {
                // Sent without waiting for or checking any acknowledgement.
                UasLogErase msg = new UasLogErase
                {
                    TargetSystem = MainView.MavConnection.SystemId,         // Use the MainView connection because it is guaranteed to be populated
                    TargetComponent = MainView.MavConnection.ComponentId    // and make system-wide decisions about closing the connection at shutdown
                };

                connection.SendMessage(msg);
            }
        }


        // Send a Log Request List message to the device. It will respond with a
        // log entry message for each matching message that the device has recorded
        private void RequestLogList(ushort startIndex, ushort endIndex)
        {
            this.startIndex = startIndex;
            this.endIndex = endIndex;

            if (connection != null)
            {
                UasLogRequestList msg = new UasLogRequestList
                {
                    TargetSystem = MainView.MavConnection.SystemId,         // Use the MainView connection because it is guaranteed to be populated
                    TargetComponent = MainView.MavConnection.ComponentId,   // and make system-wide decisions about closing the connection at shutdown
                    Start = startIndex,
                    End = endIndex
                };

                connection.SendMessage(msg);

                StartAckTimeout(AckType.AckLogEntry);
            }
        }

        // Send a LogRequestData message at the provided offset for the specified byte range.
        private void RequestLogChunk(uint offset, uint count)
        {
            this.offset = offset;
            // Widened to ulong so the sum cannot wrap. For example, offset 90 plus a count of
            // uint.MaxValue would overflow a uint but fits in a ulong.
            offset_request_end = ((ulong)offset + count);

            if (connection != null)
            {
                UasLogRequestData msg = new UasLogRequestData
                {
                    TargetSystem = MainView.MavConnection.SystemId,         // Use the MainView connection because it is guaranteed to be populated
                    TargetComponent = MainView.MavConnection.ComponentId,   // and make system-wide decisions about closing the connection at shutdown
                    Id = this.logID,
                    Ofs = this.offset,
                    Count = count
                };

                connection.SendMessage(msg);

                // We pass along the parameters supplied here so we can retry later if this message times out
                StartAckTimeout(AckType.AckLogRead);
            }
            else
            {
                FinishTransaction(false);
            }
        }

        // Send a message to close out the connection with the device and close the file
        private void StopLogStreaming()
        {
            if (connection != null)
            {
                UasLogRequestEnd msg = new UasLogRequestEnd
                {
                    TargetSystem = MainView.MavConnection.SystemId,         // Use the MainView connection because it is guaranteed to be populated
                    TargetComponent = MainView.MavConnection.ComponentId    // and make system-wide decisions about closing the connection at shutdown
                };

                connection.SendMessage(msg);
            }
            
            DisconnectFromMavlink();
            ackTimeoutTimer.Stop();
        }

        // Add an event handler to listen for incoming mavlink messages
        private void ConnectToMavlink()
        {
            if (connection != null)
            {
                connection.OnPacketReceived += HandlePacketReceived;
            }
        }

        // Remove the event handler so that we no longer listen for incoming mavlink messages
        private void DisconnectFromMavlink()
        {
            if (connection != null)
            {
                connection.OnPacketReceived -= HandlePacketReceived;
            }
        }

        // React to messages sent by the device.
        private void HandlePacketReceived(object sender, MavLinkPacketBase packet)
        {
            UasMessage m = packet.Message;

            switch (m.MessageId)
            {
                case 118:   // LOG_ENTRY
                    HandleLogEntry(m);
                    break;
                case 120:   // LOG_DATA
                    HandleLogData(m);
                    break;
            }
        }
       
        // Triggers when our device sends us a log_entry message
        private void HandleLogEntry(UasMessage m)
        {
            if(m is UasLogEntry)
            {
                UasLogEntry msg = m as UasLogEntry;

                // Ignore if we are not waiting for one
                if (expectedAck != AckType.AckLogEntry)
                {
                    return;
                }

                // Validate that we are currently handling the requested entry before we proceed - won't necessarily be the first one we receive
                if (msg.Id >= startIndex && msg.Id <= endIndex)
                {
                    // Zero Entries implies there are No Logs to download
                    if (msg.NumLogs == 0 && msg.LastLogNum == 0)
                    {
                        FinishTransaction(true);      // Go back to idle state
                        return;
                    }

                    // New entry record the information
                    logList[msg.Id] = msg;

                    // update the start index so we dont keep getting the same entries in our responses
                    startIndex = (ushort)Math.Min(logList.Keys.Min() + 1, msg.Id);

                    // The range end is taken from the vehicle's reply, so the caller's endIndex
                    // (default 0xFFFF) only bounds the first request.
                    endIndex = msg.LastLogNum;   // number of last record corresponds to the total number of logs available. We will keep requesting all logs inbetween

                    // Send completed notification - in cases where the list is being partially refreshed we will just be continually sending this update because we expect to cycle in a continous range 
                    if (logList.Count >= msg.NumLogs)
                    {
                        FinishTransaction(true);      // Go back to idle state
                        return;
                    }

                    // Requests more Log Entries from device.
                    RequestLogList(startIndex, endIndex);
                }
            }
        }
        
        // Triggers when we receive a log_data message from the device.
        private void HandleLogData(UasMessage m)
        {
            // Validate the packet
            if (m is UasLogData)
            {
                UasLogData msg = m as UasLogData;

                // Verify that this log_data message is relevant to our log transaction
                if(msg.Id != this.logID)
                {
                    // Not relevant to us
                    FinishTransaction(false);     // Cancel out of transaction
                    return;
                }

                // Ignore if we are not waiting for one
                if (expectedAck != AckType.AckLogRead)
                {
                    return;
                }

                // Ignore data that does not fit the packet payload or lies beyond the known log size
                if (msg.Data == null || (int)msg.Count > msg.Data.Length)
                {
                    return;
                }

                // Only checked when the caller supplied a size; with logSize 0 any offset is
                // accepted. Widened to ulong so Ofs + Count cannot wrap.
                if (logSize > 0 && ((ulong)msg.Ofs + msg.Count) > logSize)
                {
                    return;
                }

                // We need Hashtable to avoid wrtiting duplicate entries
                // The key is the current chunk in this log download
                uint Ofs = msg.Ofs / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN;
                if (!chunk_table.ContainsKey(Ofs.ToString()))
                {
                    chunk_table[Ofs.ToString()] = 1;

                    // We need to handle out of order messages during a download - In this case its usually because the stream
                    // got lost in transmission and is resuming...
                    if (ms.Position != msg.Ofs)
                    {
                        ms.Seek(msg.Ofs, System.IO.SeekOrigin.Begin);
                    }

                    ms.Write(msg.Data, 0, (int)msg.Count);

                    // Counted only for chunks seen for the first time, so duplicates do not
                    // inflate progress.
                    totalBytesDownloaded += msg.Count;
                    if(OnProgressReport != null)
                    {
                        OnProgressReport(this, totalBytesDownloaded);
                    }
                }

                // Updated even for duplicate chunks, because any data from the vehicle counts as
                // progress.
                offset = msg.Ofs + msg.Count;

                // In case of retries we should restart the counter since we are still making progress.
                retryCount = 0;

                // Restart the ack timeout since data is still arriving
                StartAckTimeout(AckType.AckLogRead);

                // Message size is 90, which means the log data as big as a packet, IS a full packet. So it MIGHT have been streamed in that case
                // so just wait until we have a gap in the offsets being filled
                // since ardupilot does behave that way, falsly moving on.
                if (msg.Count < MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN || msg.Count == 0 || ((msg.Ofs + msg.Count) >= offset_request_end))
                {
                    ProcessMissedChunks();
                }           
            }
        }

        // Strats the process to retry currently pending request if we do not recieve the expected ack
        private void StartAckTimeout(AckType ack)
        {
            // Set the Time Out based on the ack
            switch (ack)
            {
                case AckType.AckLogEntry:
                    // List requests retry after 1050 ms; data reads use 1200 ms.
                    ackTimeoutTimer.Interval = retryTimeoutMilliseconds;
                    break;
                case AckType.AckLogRead:
                case AckType.AckNone:
                default:
                    ackTimeoutTimer.Interval = ackTimeoutMilliseconds;
                    break;
            }

            expectedAck = ack;
            ackTimeoutTimer.Start();
        }

        // Triggered when we fail to receive and expected ack response in ackTimeout ms
        private void AckTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {

            // A late Elapsed can still arrive after the transaction has ended and expectedAck has
            // been cleared.
            if (expectedAck == AckType.AckNone)
            {
                // Apparently we are not waiting for an ack, so no reason to have been called
                return;
            }

            switch (expectedAck)
            {
                default:
                    break;
                case AckType.AckNone:
                    // We should never get this timeout
                    PostToMessages("Internal error occurred during Mission Item communication: ackTimeOut: expectedAck == AckNone");
                    break;
                case AckType.AckLogEntry:
                    // The check is greater-than, so up to 101 retries are sent before the request
                    // is reported as failed.
                    if (retryCount > maxRetryCount)
                    {
                        PostToMessages("Log list request failed, maximum retries exceeded.");
                        FinishTransaction(false);
                    }
                    else
                    {
                        retryCount++;
                        RequestLogList(startIndex, endIndex);
                    }
                    break;
                case AckType.AckLogRead:
                    if (retryCount > maxRetryCount)
                    {
                        PostToMessages("Log data read failed, maximum retries exceeded.");
                        FinishTransaction(false);
                    }
                    else
                    {
                        // On a data timeout, the gap scan re-requests whatever is still missing
                        // instead of repeating the last request.
                        retryCount++;
                        // try to get the previous chunks which were missed
                        ProcessMissedChunks();
                    }
                    break;
            }
        }

        private void SetTransactionInProgress(TransactionType value)
        {
            if (transactionInProgress != value)
            {
                transactionInProgress = value;
            }
        }

        public void FinishTransaction(bool success)
        {
            // Captured before the reset, because the switch must act on the transaction that was
            // running.
            TransactionType tmpExpectedTransactionType = transactionInProgress;
            SetTransactionInProgress(TransactionType.TransactionNone);

            switch (tmpExpectedTransactionType)
            {
                // Reached when no transaction is recorded, so listener, timer and file are all
                // released unconditionally.
                case TransactionType.TransactionNone:       // We can land here in case of connection loss.
                    StopLogStreaming();
                    DisconnectFromMavlink();

                    // Cleanup the memory stream
                    if(ms != null)
                    {
                        ms.Dispose();
                        ms = null;
                    }

                    break;
                case TransactionType.TransactionLogRequestList:
                    DisconnectFromMavlink();
                    ackTimeoutTimer.Stop();
                    if (onLogRequestCallback != null)
                    {
                        onLogRequestCallback(success, logList);
                    }
                    break;
                case TransactionType.TransactionLogRead:
                    // The path is read before Close, and the file is deleted afterwards on failure
                    // so no partial log remains.
                    string tmpPath = ms.Name;
                    ms.Close();

                    StopLogStreaming();

                    if (!success)
                    {
                        // Cleanup partially downloaded file.
                        try
                        {
                            System.IO.File.Delete(tmpPath);
                        }
                        catch (Exception)
                        {
                        }                     
                    }

                    if (onLogReadCallback != null)
                    {
                        onLogReadCallback(success);
                    }
                    break;
                case TransactionType.TransactionLogReadMissingChunks:
                    string tmpPath2 = ms.Name;
                    StopLogStreaming();
                    ms.Close();
            
                    if (!success)
                    {
                        // Cleanup partially downloaded file.
                        try
                        {
                            System.IO.File.Delete(tmpPath2);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                    if (onLogReadCallback != null)
                    {
                        onLogReadCallback(success);
                    }
                    break;
                default:
                    break;
            }
        }

        // Tries to download the missing chunks of the log file
        private int ProcessMissedChunks()
        {
            // Switching the state means that a later FinishTransaction takes the missing-chunks
            // branch, which also closes the file and invokes onLogReadCallback.
            SetTransactionInProgress(TransactionType.TransactionLogReadMissingChunks);

            int chunkCount = 0;
            int chunkStartOfs = -1; // start offset to request log data
            int misses_old = 0;

            // Scans chunk indices 0 through logSize/90. For example, logSize 900 gives indices
            // 0..10, 11 in all. With logSize 0, the length written so far stands for the size.
            for (int i = 0; i < (logSize > 0 ? logSize : ms.Length) / MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN + 1; i++)
            {
                if (!chunk_table.ContainsKey(i.ToString()))
                {
                    // A miss resets the run of received chunks, so one request can span small
                    // islands of data that has already arrived.
                    misses_old = 0;
                    chunkCount++;

                    // only once at start
                    if (chunkStartOfs < 0)
                    {
                        // The request starts at the first missing chunk found.
                        chunkStartOfs = i * MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN;
                    }
                }
                else
                {
                    misses_old++;
                    // More than 10 consecutive received chunks after a gap ends the scan, and only
                    // the first gap region is requested.
                    if (misses_old > 10 && chunkCount > 0)
                    {
                        break;
                    }
                }

                // Upper bound on the chunks counted in one scan.
                if (chunkCount >= 10000000)
                {
                    break;
                }
            }

            // download
            if (chunkCount > 0)
            {
                // The byte count is the number of missing chunks times 90. For example, 3 misses
                // starting at chunk 5 request 270 bytes from offset 450. Chunks received inside
                // that span come back as duplicates and are skipped.
                RequestLogChunk((uint)chunkStartOfs, (uint)(chunkCount * MAVLINK_MSG_LOG_DATA_FIELD_DATA_LEN));
            }
            else
            {
                // No gaps remain, so the download is complete and reported as successful.
                FinishTransaction(true);
            }

            return chunkCount;
        }
    }
}
