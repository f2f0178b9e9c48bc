using System;

namespace Utilities
{
    /// <summary>Angle conversions, range mapping and the yaw encodings the vehicle firmware uses.</summary>
    public static class MathHelper
    {
        public const double rad2deg = 180.0 / Math.PI;
        public const double deg2rad = Math.PI / 180.0;

        /// <summary>Maps value linearly from the range inMin..inMax onto outMin..outMax (no clamping).</summary>
        public static float map(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return (value - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        public static double map(double value, double inMin, double inMax, double outMin, double outMax)
        {
            return (value - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        /// <summary>Radians to degrees.</summary>
        public static double Degrees(double radians)
        {
            return radians * rad2deg;
        }

        /// <summary>An angle in degrees brought into 0 (inclusive) to 360 (exclusive); NaN stays NaN.</summary>
        public static double WrapDegrees(double degrees)
        {
            double wrapped = degrees % 360.0;
            if (wrapped < 0)
                wrapped += 360.0;
            return wrapped >= 360.0 ? 0 : wrapped;
        }

        /// <summary>
        /// Roll (X), pitch (Y) and yaw (Z) in radians of the attitude quaternion x, y, z, w
        /// (aerospace Z-Y-X order).
        /// </summary>
        public static (double X, double Y, double Z) QuaternionToEuler(double x, double y, double z, double w)
        {
            double roll = Math.Atan2(2 * (w * x + y * z), 1 - 2 * (x * x + y * y));
            double sinPitch = 2 * (w * y - z * x);
            double pitch = Math.Abs(sinPitch) >= 1 ? Math.PI / 2 * Math.Sign(sinPitch) : Math.Asin(sinPitch);
            double yaw = Math.Atan2(2 * (w * z + x * y), 1 - 2 * (y * y + z * z));
            return (roll, pitch, yaw);
        }

        /// <summary>
        /// A heading in degrees as the vehicle takes it in a position target: from firmware 1.11
        /// on in radians (-pi to pi, as in POSITION_TARGET_GLOBAL_INT), before that in degrees
        /// (0 to 360). NaN (no heading) stays NaN.
        /// </summary>
        public static double Deg2Yaw(double degrees, bool isV1_11)
        {
            if (double.IsNaN(degrees))
                return double.NaN;
            double wrapped = WrapDegrees(degrees);
            return isV1_11 ? (wrapped > 180 ? wrapped - 360 : wrapped) * deg2rad : wrapped;
        }

        /// <summary>The inverse of Deg2Yaw: a position target's yaw as a heading in degrees 0 to 360.</summary>
        public static double Yaw2Deg(double yaw, bool isV1_11)
        {
            if (double.IsNaN(yaw))
                return double.NaN;
            return WrapDegrees(isV1_11 ? yaw * rad2deg : yaw);
        }
    }
}
