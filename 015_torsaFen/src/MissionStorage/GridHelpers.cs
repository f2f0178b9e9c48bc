using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;
using System.Collections.Generic;
using Utilities;

namespace torsaFen.MissionStorage
{
    public static class GridHelpers
    {

        /// <summary>
        ///     Calculate area of polygon in square meters via a UTM projection
        /// </summary>
        /// <remarks>http://www.mathopenref.com/coordpolygonarea2.html</remarks>
        /// <param name="polygon">A list of lat/lng coordinates representing the corners of a polygon</param>
        public static double CalculatePolygonArea(List<PointLatLngAlt> polygon)
        {
            // An empty list has no area
            if (polygon.Count == 0)
            {
                // A single point or a line also yields zero, since the cross products cancel.
                return 0;
            }

            // Make sure that the polygon is closed before doing anything
            bool addedClosingPoint = polygon[0] != polygon[polygon.Count - 1];
            if (addedClosingPoint)
            {
                // The caller's list is closed here and reopened below, so it is mutated during the
                // call; the added point is removed again before returning.
                polygon.Add(polygon[0]);
            }

            CoordinateTransformationFactory ctfac = new CoordinateTransformationFactory();
            GeographicCoordinateSystem wgs84shape = GeographicCoordinateSystem.WGS84;
            // Zone number is floor((lng + 186) / 6), so 0° gives (186/6) = 31 and 13.5° gives 33;
            // the hemisphere is north unless the first corner's latitude is negative. The whole
            // polygon uses the first corner's zone.
            ProjectedCoordinateSystem wgs84shapeutm = ProjectedCoordinateSystem.WGS84_UTM((int)(((polygon[0].Lng + 186) / 6)), !(polygon[0].Lat < 0));
            var trans = ctfac.CreateFromCoordinateSystems(wgs84shape, wgs84shapeutm);

            double x1 = 0.0f;
            double y1 = 0.0f;

            // Stops one short so each step pairs a corner with the next, the last pair being the
            // closing edge added above.
            for (int i = 0; i < polygon.Count - 1; i++)
            {
                //convert to utm - which is a flat plane - and use the cross product for calculating the area
                double[] ll1 = new double[2] { polygon[i].Lng, polygon[i].Lat };
                double[] ll2 = new double[2] { polygon[i + 1].Lng, polygon[i + 1].Lat };

                double[] xy1 = trans.MathTransform.Transform(ll1);
                double[] xy2 = trans.MathTransform.Transform(ll2);

                //using the cross product to work out AxB for flat coords
                x1 += xy1[0] * xy2[1];
                y1 += xy1[1] * xy2[0];
            }


            // Shoelace formula: half the summed cross products; its sign depends on winding order,
            // hence the Math.Abs at the end.
            var ans = (x1 - y1) / 2;


            // Remove the closing lat lng pair
            if (addedClosingPoint)
            {
                polygon.RemoveAt(polygon.Count - 1);
            }

            return Math.Abs(ans);
        }

    }

}
