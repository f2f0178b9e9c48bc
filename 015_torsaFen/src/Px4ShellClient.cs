using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torsaFen.IxvaRex;
using MavLinkNet;

namespace torsaFen
{
    /// <summary>
    /// Handles MAVLink SERIAL_CONTROL-based communication with PX4 NSH shell.
    /// 
    /// This class wraps raw SERIAL_CONTROL packets and provides:
    /// - Automatic shell session start (SERIAL_CONTROL flags: RESPOND | EXCLUSIVE | MULTI)
    /// - Command history buffering and navigation (Up/Down keys)
    /// - Incoming text handling via TextReceived / StatusReceived events (ASCII content only)
    /// 
    /// To use the shell:
    /// 1) Wire it to the shell console form (Px4ConsoleForm)
    /// 2) Call EnsureShell() when entering the console (optional; SendCommand will do this automatically)
    /// 3) Forward incoming MAVLink traffic via HandleIncomingMessage(...)
    /// 4) Call ReleaseShell() when leaving the console
    /// </summary>
    public sealed class Px4ShellClient
    {
        /// <summary>
        /// Null means detached. IsConnected only checks that a transport is set, not that the link
        /// is up.
        /// </summary>
        private MAVConnection _transport;
        private const int SerialControlDataLen = 70;
        private readonly List<string> _history = new List<string>();
        private int _historyIndex = 0;

        /// <summary>
        /// Marks that a start request was sent on the current transport. Any transport change
        /// clears it.
        /// </summary>
        private bool _shellRequested = false;

        /// <summary>Raised for received shell output text.</summary>
        public event Action<string> TextReceived;

        /// <summary>Raised for status/control information (e.g. errors).</summary>
        public event Action<string> StatusReceived;
        public bool IsConnected
        {
            get { return _transport != null; }
        }

        /// <summary>
        /// Attaches this client to an open MAVConnection.
        /// </summary>
        public void AttachTransport(MAVConnection transport)
        {
            // Reattaching the same connection keeps the session flag, so no second start request
            // is sent.
            if (ReferenceEquals(_transport, transport))
                return;

            // The old session is forgotten without sending a release. The new transport sends a
            // fresh start on the next EnsureShell.
            DetachTransport();
            _transport = transport;
        }

        /// <summary>
        /// Detaches from the current MAVConnection (e.g. on shutdown or reconnect).
        /// </summary>
        public void DetachTransport()
        {
            _shellRequested = false;
            _transport = null;
        }

        /// <summary>
        /// Ensures that a shell session is active. Sends an empty request with START flags if not yet requested.
        /// Safe to call multiple times.
        /// </summary>
            public void EnsureShell()
        {
            if (_transport == null)
            {
                StatusReceived?.Invoke("No active MAVLink connection." + Environment.NewLine);
                return;
            }

            if (_shellRequested)
                return;

            // An empty start request: count 0 with a zeroed 70-byte field, flags RESPOND,
            // EXCLUSIVE and MULTI.
            UasSerialControl sc = CreateSerialControl(
                device: SerialControlDev.SHELL,
                flags: SerialControlFlag.RESPOND | SerialControlFlag.EXCLUSIVE | SerialControlFlag.MULTI,
                count: 0,
                data: new byte[SerialControlDataLen]);

            _transport.SendMessage(sc);
            // Set only after SendMessage returns. If the send throws, the next call tries to start
            // again.
            _shellRequested = true;
        }

        /// <summary>
        /// Releases the shell session (when leaving console or shutting down).
        /// </summary>
        public void ReleaseShell()
        {
            if (_transport == null)
            {
                // With no transport there is no session to release, so only the local flag is
                // cleared.
                _shellRequested = false;
                return;
            }

            if (!_shellRequested)
                return;

            // Same request without EXCLUSIVE, which gives the shell back.
            UasSerialControl sc = CreateSerialControl(
                device: SerialControlDev.SHELL,
                flags: SerialControlFlag.RESPOND | SerialControlFlag.MULTI,
                count: 0,
                data: new byte[SerialControlDataLen]);

            _transport.SendMessage(sc);
            _shellRequested = false;
        }

        /// <summary>
        /// Sends a shell command to PX4 and appends it to the internal history.
        /// Splits payload into 70-byte chunks to match SERIAL_CONTROL data size.
        /// </summary>
        public void SendCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return;

            if (_transport == null)
            {
                StatusReceived?.Invoke("Cannot send command: no active MAVLink connection." + Environment.NewLine);
                return;
            }

            // Runs before the first chunk so the start request goes out first on the link.
            EnsureShell();
            // History holds the command as typed, without the appended newline.
            AddHistory(command);

            // Ensure newline at end
            string normalized = command.EndsWith("\n", StringComparison.Ordinal)
                ? command
                : command + "\n";

            // Non-ASCII characters go out as '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(normalized);

            int offset = 0;
            while (offset < bytes.Length)
            {
                // Example: a 150-byte command gives chunks of 70, 70 and 10. The last one has
                // count 10 in a zero-padded 70-byte array.
                int len = Math.Min(SerialControlDataLen, bytes.Length - offset);
                // Each packet gets a full 70-byte array, and Count tells the receiver how many
                // bytes are valid.
                byte[] chunk = new byte[SerialControlDataLen];
                Buffer.BlockCopy(bytes, offset, chunk, 0, len);

                UasSerialControl sc = CreateSerialControl(
                    device: SerialControlDev.SHELL,
                    flags: SerialControlFlag.RESPOND | SerialControlFlag.EXCLUSIVE | SerialControlFlag.MULTI,
                    count: (byte)len,
                    data: chunk);

                _transport.SendMessage(sc);
                offset += len;
            }
        }

        /// <summary>
        /// Sends Ctrl+C (ASCII 0x03) into the shell.
        /// </summary>
        public void SendCtrlC()
        {
            if (_transport == null)
            {
                StatusReceived?.Invoke("Cannot send Ctrl+C: no active MAVLink connection." + Environment.NewLine);
                return;
            }

            byte[] data = new byte[SerialControlDataLen];
            // Count 1 means only this byte is read; the rest of the field stays zero.
            data[0] = 0x03;

            UasSerialControl sc = CreateSerialControl(
                device: SerialControlDev.SHELL,
                flags: SerialControlFlag.RESPOND | SerialControlFlag.EXCLUSIVE | SerialControlFlag.MULTI,
                count: 1,
                data: data);

            _transport.SendMessage(sc);
        }

        /// <summary>
        /// Handle incoming shell output from MAVLink (SERIAL_CONTROL with SHELL device).
        /// Call this from the MAVLink receive pump.
        /// </summary>
        public void HandleIncomingMessage(UasMessage message)
        {
            if (!(message is UasSerialControl sc))
                return;

            if (sc.Device != SerialControlDev.SHELL)
                return;

            if (sc.Count == 0 || sc.Data == null)
                return;

            // The byte cast is applied to the array length: arrays of 256 bytes or more wrap
            // around, e.g. 300 becomes 44. A 70-byte field is unaffected.
            int len = Math.Min(sc.Count, (byte)sc.Data.Length);
            if (len <= 0)
                return;

            // Text is delivered as received. A reply that spans several packets arrives as several
            // events, and lines may be split between them.
            string text = Encoding.ASCII.GetString(sc.Data, 0, len);

            // Console receives raw text; no ANSI handling
            TextReceived?.Invoke(text);
        }

        /// <summary>
        /// Returns the previous history entry (or current text if no history).
        /// Intended for Up-arrow navigation in the console.
        /// </summary>
        public string HistoryUp(string currentText)
        {
            if (_history.Count == 0)
                return currentText ?? string.Empty;

            // Stops at the oldest entry; pressing Up again keeps returning it.
            if (_historyIndex > 0)
                _historyIndex--;

            return _history[_historyIndex];
        }

        /// <summary>
        /// Returns the next history entry (or empty string at end).
        /// Intended for Down-arrow navigation in the console.
        /// </summary>
        public string HistoryDown()
        {
            if (_history.Count == 0)
                return string.Empty;

            if (_historyIndex < _history.Count - 1)
            {
                _historyIndex++;
                return _history[_historyIndex];
            }

            // Moving past the newest entry returns empty and sets the index to Count, so the next
            // Up recalls the newest entry.
            _historyIndex = _history.Count;
            return string.Empty;
        }

        #region Internals

        private static UasSerialControl CreateSerialControl(SerialControlDev device, SerialControlFlag flags, byte count, byte[] data)
        {
            return new UasSerialControl
            {
                Baudrate = 0,   // datan kautta, ei UART
                Timeout = 0,
                Device = device,
                Flags = flags,
                Count = count,
                Data = data ?? new byte[SerialControlDataLen]
            };
        }

        private void AddHistory(string command)
        {
            // Only consecutive duplicates are dropped; an earlier identical entry is kept.
            if (_history.Count == 0 || !string.Equals(_history.Last(), command, StringComparison.Ordinal))
                _history.Add(command);

            // Every send resets navigation to just past the newest entry.
            _historyIndex = _history.Count;
        }

        #endregion
    }

}
