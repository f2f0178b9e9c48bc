namespace torsaFen.IxvaRex
{
    /// <summary>The answer of <see cref="FenceCheck.CheckTarget"/>.</summary>
    public enum FenceCheckResult
    {
        Allowed,
        Blocked,
        ConfirmationRequired,
        FenceNotEnforced,
        Unknown
    }
}
