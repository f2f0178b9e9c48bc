namespace torsaFen.TorteVio
{
    /// <summary>How a setting on the UAV compares with the safety profile.</summary>
    public enum SafetyMatch
    {
        /// <summary>The profile leaves the setting out.</summary>
        Excluded,
        /// <summary>No UAV connected, or its parameters are not all read.</summary>
        NoUav,
        /// <summary>The UAV has no such parameter.</summary>
        NotAvailable,
        /// <summary>The profile has no value for it.</summary>
        NoTarget,
        Equal,
        Different,
    }
}
