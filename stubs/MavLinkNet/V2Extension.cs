// Stand-in for the MavLinkNet MAVLink library, which no package registry here serves: the reports of the program
// maker's gimbal that travel in V2_EXTENSION payloads. Their layout is not documented anywhere the program shows, so the
// stand-in defines one: little-endian values packed from the start of the payload in the order of the fields below.
using System;

namespace MavLinkNet
{
    public partial class UasV2Extension
    {
        /// <summary>MessageType <see cref="Nvision_MsgId.SYS_REPORT"/>.</summary>
        public struct SysReport
        {
            public byte systemMode, recordingStatus, activeSensor, trackerStatus;
            public float pitch, roll, fov;
        }

        /// <summary>MessageType <see cref="Nvision_MsgId.GND_CRS_REPORT"/>: where the line of sight meets the ground (NaN when unknown).</summary>
        public struct GndCrsReport
        {
            public float gndCrsLat, gndCrsLon;
        }

        /// <summary>MessageType <see cref="Nvision_MsgId.LOS_REPORT"/>: the footprint corners (latitude 400 when a corner is not on the ground).</summary>
        public struct LosReport
        {
            public float upperLeftLat, upperLeftLon, upperRightLat, upperRightLon, lowerRightLat, lowerRightLon, lowerLeftLat, lowerLeftLon;
        }

        public SysReport sysReport => new SysReport
        {
            systemMode = Payload[0], recordingStatus = Payload[1], activeSensor = Payload[2], trackerStatus = Payload[3],
            pitch = Float(4), roll = Float(8), fov = Float(12),
        };

        public GndCrsReport gndCrsReport => new GndCrsReport { gndCrsLat = Float(0), gndCrsLon = Float(4) };

        public LosReport losReport => new LosReport
        {
            upperLeftLat = Float(0), upperLeftLon = Float(4), upperRightLat = Float(8), upperRightLon = Float(12),
            lowerRightLat = Float(16), lowerRightLon = Float(20), lowerLeftLat = Float(24), lowerLeftLon = Float(28),
        };

        private float Float(int offset) => BitConverter.ToSingle(Payload, offset);
    }
}
