using System;

namespace torsaFen.MissionStorage
{
    /// <summary>
    /// What a camera (or lidar) sees from one altitude: pixel size, ground sample distance, the
    /// footprint on the ground, and the trigger distance and line spacing that give the wanted
    /// overlap and sidelap. Serializable, since survey and corridor items carry it into the undo
    /// snapshots.
    /// </summary>
    [Serializable]
    public class GroundResolution
    {
        /// <summary>Pixel size on the sensor in µm.</summary>
        public double Pix;
        /// <summary>Megapixels of the image.</summary>
        public double MP;
        /// <summary>Ground sample distance in mm per pixel.</summary>
        public double GSD;
        /// <summary>Ground sample distance in cm per pixel.</summary>
        public double GSD_CM;
        /// <summary>Footprint across the flight line in m.</summary>
        public double GroundResWidth;
        /// <summary>Footprint along the flight line in m.</summary>
        public double GroundResHeight;
        public double FootprintSquareMeter;
        /// <summary>Field of view across the line in degrees.</summary>
        public double ImageAngleAlpha;
        /// <summary>Field of view along the line in degrees.</summary>
        public double ImageAngleBeta;
        /// <summary>Sidelap in percent.</summary>
        public double SidelapDistance;
        /// <summary>Overlap in percent.</summary>
        public double OverlapDistance;
        /// <summary>Distance between two photos along a line in m.</summary>
        public double TriggerDistance;
        /// <summary>Distance between two lines in m.</summary>
        public double Spacing;
    }
}
