/*
 * Estimates line-of-sight radio coverage along a mission route. The constructor samples the route
 * at a spacing of 30 through generatePointCloud and generateProbePoints. It places a controller at
 * the first sample, raised by the device height above terrain. getSignalQuality then rates each
 * sample 1 or 0 by checking SRTM terrain under the straight line to it, and RadioLink holds the
 * results in route order.
 */
using GMap.NET;
using torsaFen;
using System;
using System.Collections.Generic;
using Utilities;

namespace RadioLinkCoveragePlugin
{
    /// <summary>
    /// One route sample. Signal is 1 when terrain leaves the line from the controller clear and 0
    /// when terrain blocks it. Coordinates are narrowed to float.
    /// </summary>
    public struct RadioCoverage
    {
        public float Lat;
        public float Lng;
        public ushort Signal;
    }
    public class RadioLinkTracer
    {
        private GMap.NET.PointLatLng _devicePosition;
        private float _deviceHeight;

        public float DeviceHeight
        {
            get { return _deviceHeight; }
            set
            {
                if (_deviceHeight != value)
                {
                    _deviceHeight = value;
                }
            }
        }

        public PointLatLngAlt UAVCrashPoint = new PointLatLngAlt();
        public List<PointLatLngAlt> PointCloud;
        public List<RadioCoverage> RadioLink;
        public PointLatLng DevicePosition
        {
            get { return _devicePosition; }
            set
            {
                if (_devicePosition != value)
                {
                    _devicePosition = value;
                }
            }
        }
        //generate the radiolink
        public RadioLinkTracer(PointLatLng DevicePosition, List<Locationwp> wps, float DeviceHeight)
        {
            this._deviceHeight = DeviceHeight;
            this._devicePosition = DevicePosition;

          
            PointCloud = new List<PointLatLngAlt>();

            PointCloud = generatePointCloud(wps);

            RadioLink = new List<RadioCoverage>();
            if(PointCloud.Count > 0)
            {
                // The controller sits at the first sample, which is the first valid waypoint. Its
                // altitude is terrain height plus DeviceHeight, so terrain 100 and height 5 give
                // 105.
                var controllerpoint = new PointLatLngAlt(PointCloud[0].Lat, PointCloud[0].Lng);
                controllerpoint.Alt = srtm.getAltitude(controllerpoint.Lat, controllerpoint.Lng).alt + DeviceHeight;
                RadioLink.Clear();
                foreach (var cp in PointCloud)
                {
                    RadioCoverage rc;
                    rc=new RadioCoverage();
                    rc.Lat = (float)cp.Lat;
                    rc.Lng = (float)cp.Lng;
                    // Sample altitude is treated as relative to the controller, so a sample at 100
                    // becomes 205 with the controller at 105. This overwrites the altitude stored
                    // in PointCloud.
                    cp.Alt = controllerpoint.Alt + cp.Alt;
                    rc.Signal = getSignalQuality(controllerpoint, cp, 10);
                    RadioLink.Add(rc);
                }
            }
               
        }
      
        /// <summary>
        /// Returns null for an empty list, so callers must pass at least one waypoint. Each valid
        /// waypoint after the first is joined to the nearest earlier valid waypoint, and that
        /// segment is sampled.
        /// </summary>
        private List<PointLatLngAlt> generatePointCloud(List<Locationwp> wps)
        {
            List<PointLatLngAlt> PointCloud = new List<PointLatLngAlt>();
            PointLatLngAlt controllerpoint;
            PointLatLngAlt wppoint;
            if (wps.Count == 0)
                return null;
            controllerpoint = wps[0].toLatLonAlt();
            int i = 0;
            for (int w = 0; w < wps.Count; w++)
            {
                if (Common.isValidPosition(wps[w]))
                {
                    if (i > 0)
                    {
                        wppoint = wps[w].toLatLonAlt();
                        int index = 1;
                        Locationwp lastWp = wps[w - index];
                        // Walks backwards past invalid entries. An earlier valid waypoint exists
                        // because i > 0, and the negative-index check stops the walk at the start
                        // of the list.
                        while (!Common.isValidPosition(lastWp))
                        {
                            if (w - index < 0)
                            {
                                break;
                            }
                            lastWp = wps[w - index];
                            index++;
                        }
                        controllerpoint=lastWp.toLatLonAlt();
                        PointCloud.AddRange(generateProbePoints(controllerpoint, wppoint, 30));
                    }
                    i++;
                }
           

            }
            return PointCloud;
        }
        private List<PointLatLngAlt> generateProbePoints(PointLatLngAlt startPt, PointLatLngAlt endPt, int probe_range=30)
        {
            List<PointLatLngAlt> points = new List<PointLatLngAlt>();

            double distance = startPt.GetDistance(endPt);

            double bearing = startPt.GetBearing(endPt);

            // The sample count is distance divided by spacing, rounded. For example, 100 / 30
            // gives 3 points at 0, 30 and 60. The end point is left out because the next segment
            // starts there. A segment shorter than half a spacing adds no points.
            int numOfPoints = (int)Math.Round(distance / probe_range);

            double altDif = (endPt.Alt - startPt.Alt) / numOfPoints;

            for (int i = 0; i < numOfPoints; i++)
            {
                var newPoint = startPt.newpos(bearing, i * probe_range);
              

                // Alt climbs linearly by altDif per point. For example, start 50, end 80 and 3
                // points give steps of 10.
                startPt.Alt +=(float)altDif;
                points.Add(newPoint);
            }

            return points;
        }

        /// <summary>
        /// Splits the straight line into probes equal steps, with a minimum of 2. It returns 0 as
        /// soon as terrain at a step rises above the line's height there, and returns 1 otherwise.
        /// For example, a line from 105 to 205 with 10 probes checks line heights 115, 125, up to
        /// 205 at the endpoint.
        /// </summary>
        private ushort getSignalQuality(PointLatLngAlt startPt, PointLatLngAlt endPt, int probes = 30)
        {

            if (probes < 2)
            {
                probes = 2;
            }
            double distance = startPt.GetDistance(endPt) / probes;

            double bearing = startPt.GetBearing(endPt);

            var altcalc = (endPt.Alt - startPt.Alt) / probes;

            for (int i = 1; i <= probes; i++)
            {
                PointLatLngAlt newPoint = startPt.newpos(bearing, i * distance);
                srtm.altresponce altresponce = srtm.getAltitude(newPoint.Lat, newPoint.Lng);

                if (altresponce.alt > (startPt.Alt + i * altcalc))
                {
                    return 0;
                }
            }

            return 1;
        }
    }
}
