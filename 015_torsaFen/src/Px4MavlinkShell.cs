using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace torsaFen
{
    /// <summary>
    /// Provides a lightweight MAVLink SERIAL_CONTROL-based shell client for PX4.
    /// 
    /// This class wraps raw SERIAL_CONTROL packets and provides:
    /// - Automatic shell session start (SERIAL_CONTROL flags: RESPOND | EXCLUSIVE | MULTI)
    /// - Command history buffering and navigation (Up/Down keys)
    /// - Incoming text handling via TextReceived / StatusReceived events (ASCII content only)
    /// 
    /// To use the shell:
    /// - Call EnsureShell() when entering the console (optional; SendCommand will do this automatically)
    /// - Forward incoming SERIAL_CONTROL data via OnSerialControlReceived(...)
    /// - Call ReleaseShell() when leaving the console
    /// </summary>
    public sealed class Px4MavlinkShell
    {
        /// <summary>
        /// Flag values are bit masks and are combined with |. DEV_SHELL selects the shell device
        /// rather than a serial port.
        /// </summary>
        public const byte SERIAL_CONTROL_DEV_SHELL = 10;
        public const ushort SERIAL_CONTROL_FLAG_REPLY = 1;
        public const ushort SERIAL_CONTROL_FLAG_RESPOND = 2;
        public const ushort SERIAL_CONTROL_FLAG_EXCLUSIVE = 4;
        public const ushort SERIAL_CONTROL_FLAG_BLOCKING = 8;
        public const ushort SERIAL_CONTROL_FLAG_MULTI = 16;

        /// <summary>
        /// Size of the SERIAL_CONTROL data field. Every outgoing packet carries exactly this many
        /// bytes, and count marks how many are used.
        /// </summary>
        private const int SERIAL_CONTROL_DATA_LEN = 70;

        private readonly List<string> _history = new List<string>();
        private int _historyIndex = 0;
        /// <summary>
        /// Tracks only whether a start request was sent; nothing confirms that the vehicle accepted
        /// it. Cleared by ResetSession and ReleaseShell so the next EnsureShell sends a start
        /// request again.
        /// </summary>
        private bool _shellRequested = false;
        /// <summary>
        /// Both delegates must be set before use; CanUseShell is false while either is null.
        /// </summary>
        public Func<bool> IsConnected { get; set; }
        public Action<byte, ushort, ushort, uint, byte, byte[]> SendSerialControl { get; set; }

        /// <summary>Raised for received shell output text.</summary>
        public event Action<string> TextReceived;

        /// <summary>Raised for status/control information (e.g. errors).</summary>
        public event Action<string> StatusReceived;

        /// <summary>
        /// Whether this shell client can send packets (connection + sender configured).
        /// </summary>
        public bool CanUseShell
        {
            get { return IsConnected != null && SendSerialControl != null && IsConnected(); }
        }

        /// <summary>
        /// Resets the internal shell session so that EnsureShell() will send a START request again
        /// for the next connection (used when MAVLink reconnects).
        /// </summary>
        public void ResetSession()
        {
            _shellRequested = false;
        }

        /// <summary>
        /// Ensures that a shell session is active. Sends an empty request with START flags if not yet requested.
        /// Safe to call multiple times.
        /// </summary>
        public void EnsureShell()
        {
            if (!CanUseShell)
            {
                StatusReceived?.Invoke("No active MAVLink connection.\r\n");
                return;
            }

            if (_shellRequested)
                return;

            // RESPOND + MULTI + EXCLUSIVE. Send empty request.
            SendEmptyRequest(withExclusive: true);
            // Set only after the send, so a missing connection leaves it false and the next call
            // tries again.
            _shellRequested = true;
        }

        /// <summary>
        /// Releases the shell session (when leaving console or shutting down).
        /// </summary>
        public void ReleaseShell()
        {
            if (!CanUseShell)
            {
                // With no link nothing can be sent, so the flag is cleared locally and the next
                // session starts fresh.
                _shellRequested = false;
                return;
            }

            if (!_shellRequested)
                return;

            // Release exclusive: send empty request without EXCLUSIVE
            SendEmptyRequest(withExclusive: false);
            _shellRequested = false;
        }

        /// <summary>
        /// Sends a shell command to PX4 and appends it to the internal history.
        /// Splits payload into 70-byte chunks to match SERIAL_CONTROL data size.
        /// </summary>
        public void SendCommand(string command)
        {
            // Blank or whitespace commands send nothing and are not added to history.
            if (string.IsNullOrWhiteSpace(command))
                return;

            if (!CanUseShell)
            {
                StatusReceived?.Invoke("Cannot send command: no active MAVLink connection.\r\n");
                return;
            }

            // Start request goes first so it precedes the first command chunk on the link.
            EnsureShell();
            // The command is stored without the added newline, so recalled entries do not carry a
            // trailing line feed.
            AddHistory(command);

            // Ensure newline at end
            string normalized = command.EndsWith("\n", StringComparison.Ordinal)
                ? command
                : command + "\n";

            // ASCII encoding turns any non-ASCII character into '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(normalized);

            int offset = 0;
            while (offset < bytes.Length)
            {
                // Example: a 150-byte line goes out as chunks of 70, 70 and 10 bytes, in order.
                int len = Math.Min(SERIAL_CONTROL_DATA_LEN, bytes.Length - offset);
                byte[] chunk = new byte[len];
                Buffer.BlockCopy(bytes, offset, chunk, 0, len);

                SendPacket(
                    device: SERIAL_CONTROL_DEV_SHELL,
                    flags: SERIAL_CONTROL_FLAG_RESPOND | SERIAL_CONTROL_FLAG_EXCLUSIVE | SERIAL_CONTROL_FLAG_MULTI,
                    payload: chunk
                );

                offset += len;
            }
        }

        /// <summary>
        /// Sends a Ctrl+C (ASCII 0x03) through the shell channel.
        /// </summary>
        public void SendCtrlC()
        {
            if (!CanUseShell)
            {
                StatusReceived?.Invoke("Cannot send Ctrl+C: no active MAVLink connection.\r\n");
                return;
            }

            SendPacket(
                device: SERIAL_CONTROL_DEV_SHELL,
                flags: SERIAL_CONTROL_FLAG_RESPOND | SERIAL_CONTROL_FLAG_EXCLUSIVE | SERIAL_CONTROL_FLAG_MULTI,
                payload: new byte[] { 0x03 }
            );
        }

        public void OnSerialControlReceived(byte device, ushort flags, byte count, byte[] data)
        {
            if (device != SERIAL_CONTROL_DEV_SHELL)
                return;

            if (data == null || count == 0)
                return;

            // The byte cast is applied to the array length: a 70-byte array stays 70, but a
            // 300-byte array becomes 44. Count never reads past the array.
            int len = Math.Min(count, (byte)data.Length);
            if (len <= 0)
                return;

            string text = System.Text.Encoding.ASCII.GetString(data, 0, len);
            TextReceived?.Invoke(text);
        }

        /// <summary>
        /// Returns the previous history entry (or current text if no history).
        /// Intended for Up-arrow navigation in the console.
        /// </summary>
        public string HistoryUp(string currentText)
        {
            // Null current text becomes empty so the caller can assign it to a TextBox directly.
            if (_history.Count == 0)
                return currentText ?? string.Empty;

            // Stops at the oldest entry; pressing Up again keeps returning entry 0.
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

            // Moving past the newest entry sets the index to Count, so the next Up returns the
            // newest entry.
            _historyIndex = _history.Count;
            return string.Empty;
        }

        #region Internals
        private void AddHistory(string command)
        {
            // Only immediate repeats are collapsed: "ls, ls" stores one entry, while "ls, top, ls"
            // stores three.
            if (_history.Count == 0 || !string.Equals(_history.Last(), command, StringComparison.Ordinal))
                _history.Add(command);

            // Every send resets navigation to just past the end, even when the command was a
            // duplicate.
            _historyIndex = _history.Count;
        }

        private void SendEmptyRequest(bool withExclusive)
        {
            ushort flags = SERIAL_CONTROL_FLAG_RESPOND | SERIAL_CONTROL_FLAG_MULTI;
            if (withExclusive)
                flags |= SERIAL_CONTROL_FLAG_EXCLUSIVE;

            SendPacket(
                device: SERIAL_CONTROL_DEV_SHELL,
                flags: flags,
                payload: Array.Empty<byte>()
            );
        }

        /// <summary>
        /// Low-level sender for SERIAL_CONTROL. Always sends full 70-byte data field (zero-padded).
        /// </summary>
        private void SendPacket(byte device, ushort flags, byte[] payload, ushort timeout = 0, uint baudrate = 0)
        {
            byte[] fullData = new byte[SERIAL_CONTROL_DATA_LEN];
            byte count = 0;

            if (payload != null && payload.Length > 0)
            {
                // Payloads longer than 70 bytes are cut to 70, so callers must chunk beforehand,
                // as SendCommand does.
                count = (byte)Math.Min(SERIAL_CONTROL_DATA_LEN, payload.Length);
                Buffer.BlockCopy(payload, 0, fullData, 0, count);
            }

            // Delegate to transport layer
            SendSerialControl?.Invoke(device, flags, timeout, baudrate, count, fullData);
        }
        #endregion
    }
}
