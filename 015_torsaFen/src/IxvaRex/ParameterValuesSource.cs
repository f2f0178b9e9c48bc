namespace torsaFen.IxvaRex
{
    /// <summary>Where the connection's parameter values were taken from (<see cref="readAllParams"/>).</summary>
    public enum ParameterValuesSource
    {
        Vehicle,
        StoredSet
    }
}
