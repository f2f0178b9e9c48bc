using System;

namespace Utilities
{
    /// <summary>The International Standard Atmosphere (troposphere and lower stratosphere).</summary>
    public static class ISA
    {
        const double SeaLevelDensity = 1.225;       // kg/m3
        const double SeaLevelTemperature = 288.15;  // K
        const double LapseRate = 0.0065;            // K/m, up to the tropopause
        const double Tropopause = 11000;            // m
        const double Gravity = 9.80665;             // m/s2
        const double GasConstant = 287.05287;       // J/(kg K), dry air

        /// <summary>Air density in kg/m3 at the given geopotential altitude in metres.</summary>
        public static double barometricDensity(double altitude)
        {
            double exponent = Gravity / (GasConstant * LapseRate);
            if (altitude <= Tropopause)
                return SeaLevelDensity * Math.Pow(1 - LapseRate * altitude / SeaLevelTemperature, exponent - 1);

            double tropopauseTemperature = SeaLevelTemperature - LapseRate * Tropopause;
            double tropopauseDensity = SeaLevelDensity * Math.Pow(tropopauseTemperature / SeaLevelTemperature, exponent - 1);
            return tropopauseDensity * Math.Exp(-Gravity * (altitude - Tropopause) / (GasConstant * tropopauseTemperature));
        }
    }
}
