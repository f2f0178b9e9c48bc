using System;

namespace Utilities
{
    /// <summary>
    /// Names a vehicle state property for the telemetry grid, optionally with warning thresholds
    /// (NaN: none), the decimals to show and what it measures (for its unit).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayTextAttribute : Attribute
    {
        public DisplayTextAttribute(string text) : this(text, float.NaN, float.NaN, 2, MeasurementType.None)
        {
        }

        public DisplayTextAttribute(string text, float tresholdMin, float tresholdMax, int decimals, MeasurementType measurementType)
        {
            Text = text;
            TresholdMin = tresholdMin;
            TresholdMax = tresholdMax;
            Decimals = decimals;
            MeasurementType = measurementType;
        }

        public string Text { get; }
        public float TresholdMin { get; }
        public float TresholdMax { get; }
        public int Decimals { get; }
        public MeasurementType MeasurementType { get; }
    }
}
