namespace torsaFen.TorteVio
{
    /// <summary>
    /// One setting with the UAV value read for it and the comparison against the target.
    /// </summary>
    public class SafetyComparison
    {
        /// <summary>
        /// Target and UavValue are nullable, so either may be absent.
        /// </summary>
        public SafetySetting Setting;
        /// <summary>target value</summary>
        public double? Target;
        /// <summary>value read from the UAV</summary>
        public double? UavValue;
        /// <summary>comparison result</summary>
        public SafetyMatch Match;
    }
}
