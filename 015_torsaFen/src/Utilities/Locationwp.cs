using System;

namespace Utilities
{
    /// <summary>What kind of planner item a waypoint is beyond its command id.</summary>
    public enum WPType
    {
        normal,
        ROI,
        poiGeneric,
        poiNormal,
        wp_do_jump,
    }

    /// <summary>
    /// One mission, fence or rally item as sent over MAVLink: command id, params 1-4, position and
    /// frame. A value type with public fields, so that a copy can be changed and stored back;
    /// serializable for the mission's undo.
    /// </summary>
    [Serializable]
    public struct Locationwp
    {
        public ushort id;
        public float p1;
        public float p2;
        public float p3;
        public float p4;
        public double lat;
        public double lng;
        public float alt;
        public byte frame;
        public object Tag;
        public string name;
        public WPType wpType;
        ushort sequence;

        public Locationwp(PointLatLngAlt point, ushort id, byte frame) : this()
        {
            lat = point.Lat;
            lng = point.Lng;
            alt = (float)point.Alt;
            this.id = id;
            this.frame = frame;
        }

        public PointLatLngAlt toLatLonAlt()
        {
            return new PointLatLngAlt(lat, lng, alt);
        }

        public Locationwp Set(double lat, double lng, double alt, ushort id, byte frame)
        {
            return Set(lat, lng, alt, id, 0, 0, 0, 0, frame);
        }

        public Locationwp Set(double lat, double lng, double alt, ushort id, float p1, float p2, float p3, float p4, byte frame)
        {
            this.lat = lat;
            this.lng = lng;
            this.alt = (float)alt;
            this.id = id;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
            this.p4 = p4;
            this.frame = frame;
            return this;
        }

        /// <summary>The item's index in the list it is uploaded with.</summary>
        public ushort SequenceNumber()
        {
            return sequence;
        }

        public void SetSequenceNumber(ushort value)
        {
            sequence = value;
        }
    }
}
