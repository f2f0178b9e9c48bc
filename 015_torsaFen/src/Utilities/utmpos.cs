/*
 * Converts between WGS84 latitude/longitude and UTM coordinates using the series expansions of the
 * transverse Mercator projection. Forward takes degrees and a zone and writes easting and northing
 * through out parameters. ToLLA does the reverse for the stored x, y and zone. Both use the same
 * constants, the same central meridian, and the sign of the zone to choose the hemisphere.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    /// <summary>
    /// A UTM position: easting x and northing y in metres in a zone (1 to 60, negative in the
    /// southern hemisphere), with the WGS84 transverse Mercator projection both ways.
    /// </summary>
    public class utmpos
    {
        const double A = 6378137.0;                 // WGS84 semi-major axis
        const double F = 1 / 298.257223563;         // WGS84 flattening
        const double K0 = 0.9996;                   // scale on the central meridian
        const double FalseEasting = 500000.0;
        const double FalseNorthingSouth = 10000000.0;
        static readonly double E2 = F * (2 - F);    // first eccentricity squared
        static readonly double Ep2 = E2 / (1 - E2); // second eccentricity squared

        public double x;
        public double y;
        public int zone;

        public utmpos(double x, double y, int zone)
        {
            this.x = x;
            this.y = y;
            this.zone = zone;
        }

        public static List<utmpos> ToList(List<double[]> points, int zone)
        {
            // Only p[0] (x) and p[1] (y) are read; extra elements are ignored and a shorter array
            // throws IndexOutOfRangeException.
            return points.Select(p => new utmpos(p[0], p[1], zone)).ToList();
        }

        static double CentralMeridian(int zone)
        {
            // The sign of zone is dropped, so both hemispheres share a meridian: zone 31 or -31
            // gives (31 - 1) * 6 - 180 + 3 = 3 degrees, and zone 1 gives -177.
            return (Math.Abs(zone) - 1) * 6 - 180 + 3;
        }

        static double MeridianArc(double phi)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            // Distance in metres along the meridian from the equator to latitude phi (radians), as
            // a series in E2 up to its cube; phi 0 gives 0.
            return A * ((1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
                - (3 * E2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
                - (35 * e6 / 3072) * Math.Sin(6 * phi));
        }

        /// <summary>Projects latitude/longitude (degrees) into the given zone.</summary>
        internal static void Forward(double lat, double lng, int zone, out double easting, out double northing)
        {
            double phi = lat * MathHelper.deg2rad;
            double dLambda = MathHelper.WrapDegrees(lng - CentralMeridian(zone) + 180) - 180;
            double sin = Math.Sin(phi), cos = Math.Cos(phi), tan = Math.Tan(phi);
            double n = A / Math.Sqrt(1 - E2 * sin * sin);
            double t = tan * tan;
            double c = Ep2 * cos * cos;
            // a is the longitude offset in radians scaled by cos(phi), the small quantity both
            // series below expand in; at a = 0 the easting is exactly 500000.
            double a = cos * dLambda * MathHelper.deg2rad;

            easting = FalseEasting + K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
                + (5 - 18 * t + t * t + 72 * c - 58 * Ep2) * Math.Pow(a, 5) / 120);
            northing = K0 * (MeridianArc(phi) + n * tan * (a * a / 2
                + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * Ep2) * Math.Pow(a, 6) / 720));
            // The zone's sign, not the sign of lat, picks the 10,000,000 m offset, so a southern
            // point must come with a negative zone.
            if (zone < 0)
                northing += FalseNorthingSouth;
        }

        /// <summary>Latitude and longitude in degrees of this position (altitude 0).</summary>
        public PointLatLngAlt ToLLA()
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            // Removing the false northing and the scale gives the meridian arc length m that
            // Forward would have produced.
            double m = (zone < 0 ? y - FalseNorthingSouth : y) / K0;
            // mu divides m by the leading coefficient of MeridianArc; the series for phi1 then
            // corrects it to the footpoint latitude, whose arc equals m.
            double mu = m / (A * (1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            double sin = Math.Sin(phi1), cos = Math.Cos(phi1), tan = Math.Tan(phi1);
            double c1 = Ep2 * cos * cos;
            double t1 = tan * tan;
            double n1 = A / Math.Sqrt(1 - E2 * sin * sin);
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sin * sin, 1.5);
            // At x = 500000, d is 0, so phi equals phi1 and the longitude equals the central
            // meridian.
            double d = (x - FalseEasting) / (n1 * K0);

            double phi = phi1 - (n1 * tan / r1) * (d * d / 2
                - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * Ep2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * Ep2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            double lambda = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * Ep2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cos;

            return new PointLatLngAlt(phi * MathHelper.rad2deg, CentralMeridian(zone) + lambda * MathHelper.rad2deg, 0);
        }
    }
}
