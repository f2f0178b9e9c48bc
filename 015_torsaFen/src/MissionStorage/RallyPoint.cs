/*
 * Serializable rally point: a Locationwp with a name that defaults to "Rally". The constructors
 * start from an empty waypoint, take a given waypoint, or copy latitude, longitude and altitude
 * (as float) from a PointLatLngAlt.
 */
using System;

namespace torsaFen.MissionStorage
{
	[Serializable]
	public class RallyPoint
	{
		public Utilities.Locationwp Waypoint { get; set; }

		public string Name { get; set; } = "Rally";
        public RallyPoint()
		{
			Waypoint = new Utilities.Locationwp();
		}

		public RallyPoint(Utilities.Locationwp wp)
		{
			Waypoint = wp;
		}

		public RallyPoint(Utilities.PointLatLngAlt pt)
		{
			Waypoint = new Utilities.Locationwp
			{
				lat = pt.Lat,
				lng = pt.Lng,
				alt = (float)pt.Alt
			};
		}
	}
}
