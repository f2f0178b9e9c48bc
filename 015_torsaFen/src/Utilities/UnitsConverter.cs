using System;
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// The unit systems the program can show. METRIC and IMPERIAL are the names the "Units"
    /// setting stores (Enum.GetName); the other names are spellings callers use for the same
    /// values. The declaration order makes Enum.GetName return METRIC and IMPERIAL under Mono and
    /// the .NET Framework (they look names up by binary search over the value-sorted members).
    /// </summary>
    public enum UNITS_TYPE
    {
        Metric = 0,
        UNIT_TYPE_METRIC = 0,
        METRIC = 0,
        IMPERIAL = 1,
        Imperial = 1,
    }

    /// <summary>
    /// What a telemetry value measures, which decides the unit shown beside it. The lower-case
    /// names are the spellings of the telemetry module configuration for the same kinds.
    /// </summary>
    public enum MeasurementType
    {
        None,
        Speed,
        Distance,
        Altitude,
        Temperature,
        amperage,
        speed = Speed,
        height = Altitude,
    }

    /// <summary>
    /// Converts between the vehicle's units (metres, m/s, degrees Celsius) and the units the user
    /// chose: metric (m, m/s, °C) or imperial (ft, knots, °F).
    /// </summary>
    public class UnitsConverter
    {
        const double MetresPerFoot = 0.3048;
        const double MetresPerSecondPerKnot = 1852.0 / 3600.0;

        /// <summary>Unit labels per measurement type; Item1 is indexed by unitsTypeIndex (0 metric, 1 imperial).</summary>
        public static readonly Dictionary<MeasurementType, Tuple<string[]>> MeasurementTypeConvert = new Dictionary<MeasurementType, Tuple<string[]>>
        {
            { MeasurementType.None, Tuple.Create(new[] { "", "" }) },
            { MeasurementType.Speed, Tuple.Create(new[] { "m/s", "kn" }) },
            { MeasurementType.Distance, Tuple.Create(new[] { "m", "ft" }) },
            { MeasurementType.Altitude, Tuple.Create(new[] { "m", "ft" }) },
            { MeasurementType.Temperature, Tuple.Create(new[] { "°C", "°F" }) },
            { MeasurementType.amperage, Tuple.Create(new[] { "A", "A" }) },
        };

        bool imperial;

        public void Initialize(UNITS_TYPE unitsType)
        {
            imperial = unitsType == UNITS_TYPE.IMPERIAL;
        }

        public UNITS_TYPE GetUnitsType => imperial ? UNITS_TYPE.IMPERIAL : UNITS_TYPE.METRIC;

        public int unitsTypeIndex => imperial ? 1 : 0;

        public string GetDistanceUnits => MeasurementTypeConvert[MeasurementType.Distance].Item1[unitsTypeIndex];
        public string GetAltitudeUnits => MeasurementTypeConvert[MeasurementType.Altitude].Item1[unitsTypeIndex];
        public string GetSpeedUnits => MeasurementTypeConvert[MeasurementType.Speed].Item1[unitsTypeIndex];
        public string GetTemperatureUnits => MeasurementTypeConvert[MeasurementType.Temperature].Item1[unitsTypeIndex];

        public double DistanceToDisplayUnits(double metres)
        {
            return imperial ? metres / MetresPerFoot : metres;
        }

        public double AltitudeToDisplayUnits(double metres)
        {
            return imperial ? metres / MetresPerFoot : metres;
        }

        public double SpeedToDisplayUnits(double metresPerSecond)
        {
            return imperial ? metresPerSecond / MetresPerSecondPerKnot : metresPerSecond;
        }

        public double TemperatureToDisplayUnits(double celsius)
        {
            return imperial ? celsius * 9 / 5 + 32 : celsius;
        }

        /// <summary>A value in the vehicle's units shown in the chosen units, by what it measures.</summary>
        public double ToDisplayUnits(MeasurementType type, double value)
        {
            switch (type)
            {
                case MeasurementType.Speed: return SpeedToDisplayUnits(value);
                case MeasurementType.Distance: return DistanceToDisplayUnits(value);
                case MeasurementType.Altitude: return AltitudeToDisplayUnits(value);
                case MeasurementType.Temperature: return TemperatureToDisplayUnits(value);
                default: return value;
            }
        }

        public double DistanceToApUnits(double displayed)
        {
            return imperial ? displayed * MetresPerFoot : displayed;
        }

        public double AltitudeToApUnits(double displayed)
        {
            return imperial ? displayed * MetresPerFoot : displayed;
        }

        public double SpeedToApUnits(double displayed)
        {
            return imperial ? displayed * MetresPerSecondPerKnot : displayed;
        }
    }
}
