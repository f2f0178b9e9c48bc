namespace torsaFen.IxvaRex.Heartbeat_decoder
{
    /// <summary>
    /// Unified PX4 mode decoder result for both:
    /// 1) HEARTBEAT.custom_mode
    /// 2) HIGH_LATENCY2.custom_mode
    /// </summary>
    public sealed class Px4DecodedMode
    {
        /// <summary>
        /// Raw 32-bit custom_mode from HEARTBEAT. 0 when decoded from HIGH_LATENCY2.
        /// </summary>
        public uint Raw32 { get; set; }

        /// <summary>
        /// Raw 16-bit custom_mode from HIGH_LATENCY2. 0 when decoded from HEARTBEAT.
        /// </summary>
        public ushort Raw16 { get; set; }

        /// <summary>
        /// Effective PX4 main mode.
        /// </summary>
        public byte MainMode { get; set; }

        /// <summary>
        /// Effective PX4 auto/sub mode value.
        /// </summary>
        public byte SubMode { get; set; }

        /// <summary>
        /// Human-readable main mode name, e.g. AUTO / POSCTL / OFFBOARD.
        /// </summary>
        public string MainModeName { get; set; }

        /// <summary>
        /// Human-readable sub mode name, e.g. MISSION / RTL / LAND.
        /// </summary>
        public string SubModeName { get; set; }

        /// <summary>
        /// Combined display string, e.g. AUTO.MISSION / POSCTL.POSCTL / OFFBOARD.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// True when MainMode is understood by this decoder.
        /// </summary>
        public bool IsKnownMainMode { get; set; }

        /// <summary>
        /// True when SubMode is understood under the decoded MainMode.
        /// </summary>
        public bool IsKnownSubMode { get; set; }

        /// <summary>
        /// Optional source marker, e.g. HEARTBEAT or HIGH_LATENCY2.
        /// </summary>
        public string Source { get; set; }
    }
}
