using torsaFen.SeldaTra;
using torsaFen.IxvaRex;
using MavLinkNet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Windows.Forms;
using Utilities;

/*  mavlink frame - v1
BYTE BITS
BYTE
0 8 uint8_t magic = MAVLINK_STX ,Magic Marker

1 8 uint8_t payload_len Length of Payload Data

2 8 uint8_t seq

Please note that this byte is not used to distinguish telemetry links. Link

identification on a system level is done by using different frequencies, or

orthogonal codes
Sequence number to be able to detect lost packets

3 8 uint8_t sysid System ID of the sender
An ID to allow multiple MAVLink enabled systems to communicate on one data

link.

4 8 uint8_t componid The ID of sending component.
An id to allow a component to distinguish from which other component inside

the same system it was received.

5 8 uint8_t msgid ID of message in payload

6 to (n+6) 8*n uint8_t payload The space of the payload depends on the messages sent.

(n+6), (n+7) 2x8 uint16_t checksum
(n+8), (n+9) 2x8 Signature

optional signature
*/


/*   mavlink frame - v2
BYTE BYTE_OFFSET BITS TYPE FIELD DESCRIPTION

0 0x00 8 - magic A protocol-specific start-of-frame identifier (0x0XFD for MAVLink v2)

1 0x01 8 uint8_t payload_len Length of payload field in bytes. The number of bytes in the Payload field; excludes the CRC Extra byte (if present).

2 0x02 8 uint8_t incompat_flags See message header flags

3 0x03 8 uint8_t compat_flags See message header flags

4 0x04 8 uint8_t seq See message header fields

5 0x05 8 uint8_t sysid See message header fields

6 0x06 8 uint8_t compid See message header fields

7 0x07 24/8 uint8_t[3]/uint24_t msgid ID of message in payload. The ID depends on the MAVLink Dialect.

+payload_len 0x0b+n 16 uint16_t CRC - All bytes after the magic field and before this one are used to calculate the CRC. A seed is used to produce the final CRC: this is based on the name of the message and its fields. It serves to ensure that the sender and recipient here agree on the order and data types for fields. This seed is computed from the message XML definition.

(incompat_flags & 0x01) == 0 ? 0x0d+n : 0x1b+n 0, 8 or 104bits uint8_t[13]/uint104_t signature Identifies the key holder, and counts packets to detect replay attacks (all-zero if unused).
*/

namespace torsaFen.Modules
{
    /// <summary>
    /// Adds a toggle button to the top tool strip. While the toggle is on, it forwards selected
    /// received MAVLink packets as UDP datagrams to the configured host:port.
    /// </summary>
    public class SAS
    {
        /// <summary>
        /// One client is shared by all instances. It is never bound, so the OS picks a local port
        /// on the first Send.
        /// </summary>
        private static readonly UdpClient udpClient = new UdpClient();

        // Dependencies for building and sending MAVLink
        private readonly MainView mainView;
        private readonly MAVConnection mavConnection; // If you do forwarding
        private ToolStripButton sasToolStripButton;
        private ToolStripSeparator sasSeparator;
        private bool isActive = false;


        public List<SasConfig> SasConfigs;
        public SasRootConfig sasRootConfig;


        // Constructor
        public SAS(MainView mainView, MAVConnection mavConnection)
        {
            this.mainView = mainView ?? throw new ArgumentNullException(nameof(mainView));
            this.mavConnection = mavConnection ?? throw new ArgumentNullException(nameof(mavConnection));
        }

        // Call this once logic starts (e.g., after opening serial port).
        public void Initialize()
        {
            // Initialize must run before any click or packet event, because those handlers
            // dereference sasRootConfig and SasConfigs.
            sasRootConfig = SasConfigManager.Load();
            SasConfigs = sasRootConfig.Config;

            AddButtonToUI();
            // Packets are hooked only after the button exists. isActive starts false, so packets
            // are ignored until the first click.
            HookMavlinkEvents();
        }


        /// <summary>
        /// ExtraFields keeps unknown JSON keys, so Save writes them back unchanged.
        /// </summary>
        public class SasRootConfig
        {
            [JsonProperty("buttonText")]
            public string ButtonText { get; set; }

            [JsonProperty("buttonTipText")]
            public string ButtonTipText { get; set; }

            [JsonProperty("colorInactive")]
            public string ColorInactive { get; set; }

            [JsonProperty("colorActive")]
            public string ColorActive { get; set; }

            [JsonProperty("config")]
            public List<SasConfig> Config { get; set; } = new List<SasConfig>();

            // Catch remaining unknown propertie
            [JsonExtensionData]
            public IDictionary<string, JToken> ExtraFields { get; set; }
        }


        private void AddButtonToUI()
        {
            // Invoke runs the block on the UI thread and blocks the caller until it finishes. It
            // needs mainView's handle to exist already.
            mainView.Invoke((MethodInvoker)delegate
            {
                // Compute exact pixel width of the text
                Size textSize = TextRenderer.MeasureText(
                    this.sasRootConfig.ButtonText,
                    mainView.TopMenuToolStrip.Font,
                    new Size(int.MaxValue, int.MaxValue),
                    TextFormatFlags.SingleLine | TextFormatFlags.NoPadding
                );
                Console.WriteLine($"calculated text width {textSize.Width} of {this.sasRootConfig.ButtonText}");

                // Create the toggle button
                sasToolStripButton = new ToolStripButton
                {
                    Name = "abcdef",
                    Text = this.sasRootConfig.ButtonText,
                    ToolTipText = this.sasRootConfig.ButtonTipText,
                    DisplayStyle = ToolStripItemDisplayStyle.Text,
                    Alignment = ToolStripItemAlignment.Right,
                    AutoSize = false,

                    // Force RTL
                    RightToLeft = RightToLeft.Yes,
                    // 1) Measure the text exactly
                    Width = textSize.Width + 12 + 0,

                    BackColor = Color.FromName(this.sasRootConfig.ColorInactive ?? "Yellow"),
                    ForeColor = Color.Black,
                    Tag = "abcdef"

                };
                sasToolStripButton.Margin = new Padding(0);
                sasToolStripButton.Padding = new Padding(2,1,2,1);

                // The button is kept two pixels shorter than the strip.
                sasToolStripButton.Height = mainView.TopMenuToolStrip.Height - 2;
                Console.WriteLine($"created text width {sasToolStripButton.Width} of {sasToolStripButton.Text}");

                // Subscribe to clicks
                sasToolStripButton.Click += SasButton_Click;
                // The Paint handler draws its own background, text and border over the button.
                sasToolStripButton.Paint += SasToolStripButton_Paint;

                // Finally, add to the strip
                mainView.TopMenuToolStrip.Items.Add(sasToolStripButton);
                sasToolStripButton.ForeColor = Color.Black;

                sasToolStripButton.AutoSize = false;
                // The width is set again after the Add, to the text width plus 2 pixels. This is
                // the value the button keeps.
                sasToolStripButton.Width = textSize.Width + 2;
                Console.WriteLine($"added button text width {sasToolStripButton.Width}");

                sasToolStripButton.Invalidate();

                Console.WriteLine($"after Invalidate text width {sasToolStripButton.Width}");
            });
        }

        private void SasToolStripButton_Paint(object sender, PaintEventArgs e)
        {
            var btn = sender as ToolStripButton;
            if (btn == null) return;

            // Local coordinates are used, then enlarged by 2 pixels horizontally and 1 vertically
            // on each side. Example: a 60x20 button gives the rectangle (-2,-1) at 64x22, so the
            // fill covers the edges.
            var bounds = new Rectangle(Point.Empty, btn.Bounds.Size);
            bounds.Inflate(2, 1);

            // 1) Fill background
            using (var bg = new SolidBrush(btn.BackColor))
                e.Graphics.FillRectangle(bg, bounds);

            // 2) Draw text centered
            TextRenderer.DrawText(
                e.Graphics,
                btn.Text,
                btn.Font,
                bounds,
                btn.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
            );

            // 3) Optional border
            using (var pen = new Pen(ControlPaint.Dark(btn.BackColor)))
                e.Graphics.DrawRectangle(pen, 0, 0, bounds.Width - 1, bounds.Height - 1);
        }

        /// <summary>
        /// IP holds "host:port", as parsed by SendMessage. Messages lists the MAVLink message ids
        /// to forward.
        /// </summary>
        public class SasInterface
        {
            [JsonProperty("ip")]
            public string IP { get; set; }

            [JsonProperty("messages")]
            public List<int> Messages { get; set; } = new List<int>();

            [JsonProperty("active")]
            public bool Active { get; set; }

            [JsonExtensionData]
            public IDictionary<string, JToken> ExtraFields { get; set; }
        }
        /// <summary>
        /// Only entries named exactly "DELTA" are acted on. VideoOut is not read in this class.
        /// </summary>
        public class SasConfig
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("active")]
            public bool Active { get; set; }

            [JsonProperty("mavlink_out")]
            public SasInterface MavlinkOut { get; set; }

            [JsonProperty("video_out")]
            public SasInterface VideoOut { get; set; }

            [JsonExtensionData]
            public IDictionary<string, JToken> ExtraFields { get; set; }
        }

        public static class SasConfigManager
        {
            private static readonly string ConfigName = "sas_config.json";

            private static string WorkConfigPath;
            private static string DefaultConfigPath;


            /// <summary>
            /// On first run the default file under GDSAS, relative to the working directory, is
            /// copied to the user data folder. From then on only the user's copy is read. Throws if
            /// neither file exists.
            /// </summary>
            public static SasRootConfig Load()
            {
                WorkConfigPath = Path.Combine(Settings.GetUserDataDirectory(), ConfigName);
                DefaultConfigPath = Path.Combine("GDSAS", ConfigName);
                if (!File.Exists(WorkConfigPath))
                    File.Copy(DefaultConfigPath, WorkConfigPath);

                string json = File.ReadAllText(WorkConfigPath);
                return JsonConvert.DeserializeObject<SasRootConfig>(json);
            }

            /// <summary>
            /// Writes to the path set by Load, so Load must have run first.
            /// </summary>
            public static void Save(SasRootConfig configs)
            {
                string json = JsonConvert.SerializeObject(configs, Formatting.Indented);
                File.WriteAllText(WorkConfigPath, json);
            }
        }


        private void SasButton_Click(object sender, EventArgs e)
        {
            // Toggle the SAS state
            isActive = !isActive;

            // Pick colors
            Color colorActive = Color.FromName(this.sasRootConfig.ColorActive ?? "LightSkyBlue");
            // These fallback colors apply when the config omits a color.
            Color colorInActive = Color.FromName(this.sasRootConfig.ColorInactive ?? "Yellow");
            // Apply the color
            sasToolStripButton.BackColor = isActive ? colorActive : colorInActive;
            sasToolStripButton.ForeColor = Color.Black;

            // Optionally notify other parts of your code
            OnSASButtonToggled(isActive);
            sasToolStripButton.Invalidate();
        }

        private void HookMavlinkEvents()
        {
            mavConnection.OnPacketReceived += MavConnection_OnPacketReceived;
        }

        private void MavConnection_OnPacketReceived(object sender, MavLinkPacketBase packet)
        {
            // Every packet is dropped while the toggle is off.
            if (!isActive)
                return;

            foreach (var config in SasConfigs)
            {
                if (config.Active)
                {
                    if(config.Name=="DELTA")
                        MavlinkDelta(config, packet);
                }
            }
        }

        /// <summary>
        /// An active DELTA entry must have mavlink_out set, or this throws inside the packet
        /// handler.
        /// </summary>
        private void MavlinkDelta(SasConfig cfg, MavLinkPacketBase packet)
        {
            var msg = packet.Message;
            if (msg == null)
                return;

            // If we have a list of messages that trigger forward, check membership:
            if (cfg.MavlinkOut.Messages != null &&
                cfg.MavlinkOut.Messages.Contains((int)msg.MessageId))
            {
                SendMessage(cfg.MavlinkOut.IP, packet);
            }
        }

        /// <summary>
        /// Rebuilds the frame from the packet's fields rather than forwarding the received bytes.
        /// Every failure, including a bad address, a DNS error or a send error, is swallowed, so
        /// the packet is just dropped.
        /// </summary>
        private void SendMessage(string address, MavLinkPacketBase packet)
        {
            if (packet == null) return;
            if (string.IsNullOrWhiteSpace(address)) return;

            try
            {
                // --- Parse and resolve the destination address (host:port) ---
                int sep = address.LastIndexOf(':');
                if (sep <= 0 || sep == address.Length - 1)
                    throw new FormatException("Invalid address format: '" + address + "' (expected host:port)");

                string host = address.Substring(0, sep);
                string portStr = address.Substring(sep + 1);

                if (!int.TryParse(portStr, out int port))
                    throw new FormatException("Invalid port in address '" + address + "'");

                System.Net.IPAddress ip;
                if (!System.Net.IPAddress.TryParse(host, out ip))
                {
                    // resolve hostname
                    var hostEntries = System.Net.Dns.GetHostAddresses(host);
                    if (hostEntries == null || hostEntries.Length == 0)
                        throw new Exception("Unable to resolve host '" + host + "'");
                    ip = hostEntries.First();
                }

                var endpoint = new System.Net.IPEndPoint(ip, port);

                // --- Build the MAVLink frame bytes ---
                var bytes = new System.Collections.Generic.List<byte>();

                int wireVer = Convert.ToInt32(packet.WireProtocolVersion);
                int msgId = 0;
                if (packet.Message != null)
                    msgId = Convert.ToInt32(packet.Message.MessageId);

                // Normalize payload: use provided payload bytes if present or empty array.
                byte payloadLen8 = packet.PayLoadLength;
                byte[] rawPayload = packet.Payload ?? new byte[0];

                // If PayloadLength indicates larger size than Payload array (shouldn't normally happen),
                // pad or truncate to PayloadLength
                if (rawPayload.Length < payloadLen8)
                {
                    var padded = new byte[payloadLen8];
                    Array.Copy(rawPayload, 0, padded, 0, rawPayload.Length);
                    rawPayload = padded;
                }
                else if (rawPayload.Length > payloadLen8)
                {
                    var trunc = new byte[payloadLen8];
                    Array.Copy(rawPayload, 0, trunc, 0, payloadLen8);
                    rawPayload = trunc;
                }

                // crc extra (if you provide it, it will be used)
                int? crcExtra = GetCrcExtraFromUasMessage(packet.Message);

                // --- Build header + payload (without checksum) ---
                if (packet.WireProtocolVersion == WireProtocolVersion.V20)
                {
                    // MAVLink v2 magic
                    bytes.Add(0xFD);
                    bytes.Add(payloadLen8);
                    byte compat = 0;
                    byte incompat = 0;
                    bytes.Add(compat);
                    bytes.Add(incompat);
                    bytes.Add(packet.PacketSequenceNumber);
                    bytes.Add(packet.SystemId);
                    bytes.Add(packet.ComponentId);
                    // 24-bit message id
                    bytes.Add((byte)(msgId & 0xFF));
                    bytes.Add((byte)((msgId >> 8) & 0xFF));
                    bytes.Add((byte)((msgId >> 16) & 0xFF));
                    if (payloadLen8 > 0)
                        bytes.AddRange(rawPayload);
                }
                else
                {
                    // MAVLink v1 magic
                    bytes.Add(0xFE);
                    bytes.Add(payloadLen8);
                    bytes.Add(packet.PacketSequenceNumber);
                    bytes.Add(packet.SystemId);
                    bytes.Add(packet.ComponentId);
                    bytes.Add((byte)(msgId & 0xFF));
                    if (payloadLen8 > 0)
                        bytes.AddRange(rawPayload);
                }

                // --- Compute CRC (X25) over bytes[1..end-of-payload] exactly as MAVLink does ---
                ushort crc = 0xFFFF;
                if (bytes.Count < 2)
                    throw new InvalidOperationException("built frame is too short to checksum");

                // Index 0 is the magic byte, which MAVLink leaves out of the checksum.
                for (int i = 1; i < bytes.Count; i++)
                    crc = MavLinkNet.MavLinkPacketBase.X25CrcAccumulate(bytes[i], crc);

                // incorporate crc_extra if available (use EVERY message's crc_extra, not only Heartbeat)
                if (crcExtra.HasValue)
                {
                    // crc_extra is folded in last. The checksum is appended little endian, low
                    // byte first.
                    crc = MavLinkNet.MavLinkPacketBase.X25CrcAccumulate((byte)(crcExtra.Value & 0xFF), crc);
                    // Append checksum little-endian
                    bytes.Add((byte)(crc & 0xFF));
                    bytes.Add((byte)((crc >> 8) & 0xFF));
                }
                else
                {
                    // No crc_extra available: if user provided Checksum1/Checksum2 use them,
                    // otherwise compute CRC without crc_extra (still better than missing CRC).
                    if (packet.Checksum1 != 0 || packet.Checksum2 != 0)
                    {
                        bytes.Add(packet.Checksum1);
                        bytes.Add(packet.Checksum2);
                    }
                    else
                    {
                        // final accumulate without crc_extra and append
                        crc = MavLinkNet.MavLinkPacketBase.X25CrcAccumulate((byte)0, crc);
                        bytes.Add((byte)(crc & 0xFF));
                        bytes.Add((byte)((crc >> 8) & 0xFF));
                    }
                }

                // --- Send the packet over UDP ---
                var toSend = bytes.ToArray();
                // One datagram is sent per frame, synchronously, on the thread that raised the
                // packet event.
                udpClient.Send(toSend, toSend.Length, endpoint);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Try to retrieve the crc_extra byte from the provided UasMessage.
        /// Many generated dialect classes expose a static/instance CrcExtra or Crc property.
        /// This helper checks common names via reflection and returns the value or null.
        /// </summary>
        private int? GetCrcExtraFromUasMessage(object uasMessageObj)
        {
            if (uasMessageObj == null)
                return null;

            var t = uasMessageObj.GetType();

            // Common property/field names seen in code-generated message classes
            string[] candidateNames = new[] { "CrcExtra", "crc_extra", "crcExtra", "crc", "Crc", "CRC", "extra_crc", "message_crc" };

            // First check properties
            foreach (var name in candidateNames)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (p != null)
                {
                    var val = p.GetValue(uasMessageObj);
                    if (val is byte) return (byte)val;
                    // Example: 0x1A5 becomes 0xA5.
                    if (val is int) return (int)val & 0xFF;
                    if (val != null)
                    {
                        // try convert
                        try { return Convert.ToInt32(val) & 0xFF; } catch { }
                    }
                }
                // Then fields
                var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                {
                    var val = f.GetValue(uasMessageObj);
                    if (val is byte) return (byte)val;
                    if (val is int) return (int)val & 0xFF;
                    if (val != null)
                    {
                        try { return Convert.ToInt32(val) & 0xFF; } catch { }
                    }
                }
            }

            // If we couldn't find a CRC extra, return null and let the caller fall back.
            return null;
        }


        private void OnSASButtonToggled(bool state)
        {
        }

        // Cleanup
        public void Dispose()
        {
            try
            {
                if (mavConnection != null)
                    mavConnection.OnPacketReceived -= MavConnection_OnPacketReceived;
            }
            catch { }

            if (sasToolStripButton != null)
            {
                sasToolStripButton.Click -= SasButton_Click;

                if (mainView.TopMenuToolStrip.Items.Contains(sasToolStripButton))
                    mainView.TopMenuToolStrip.Items.Remove(sasToolStripButton);

                sasToolStripButton.Dispose();
                sasToolStripButton = null;
            }

            if (sasSeparator != null)
            {
                if (mainView.TopMenuToolStrip.Items.Contains(sasSeparator))
                    mainView.TopMenuToolStrip.Items.Remove(sasSeparator);

                sasSeparator.Dispose();
                sasSeparator = null;
            }
        }
    }
}
