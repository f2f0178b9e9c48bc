/*
 * Reports which MAVLink sensor and subsystem flags are set in a 32-bit mask, with one bool
 * property per MAVSYSSTATUSSENSOR flag. SetValue stores the mask as a 32-bit BitArray. Each
 * property reads its flag by turning the flag's single-bit value into a bit position with
 * ConvertValuetoBitmaskOffset and indexing the array with that position. Until SetValue is first
 * called, every property reads false. Each SetValue call replaces the whole mask, so the
 * properties reflect only the latest value.
 */
using Mavlink.Net.Messages;
using System.Collections;

namespace torsaFen.IxvaRex
{
    class MAVSensors
    {

        /// <summary>
        /// Holds the last mask. Index i is the flag whose value is 1 &lt;&lt; i, and all 32 bits
        /// start false.
        /// </summary>
        private BitArray bitArray = new BitArray(32);

        public MAVSensors()
        {
           
        }

        /// <summary>
        /// Each property indexes by bit position, not by flag value: a flag worth 32 is 1 &lt;&lt;
        /// 5, so it reads bit 5.
        /// </summary>
        public bool gyro { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_GYRO)]; } }
        public bool accelerometer { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_ACCEL)]; } }
        public bool compass { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_MAG)]; } }
        public bool barometer { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_ABSOLUTE_PRESSURE)]; } }        
        public bool differential_pressure { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_DIFFERENTIAL_PRESSURE)]; } }
        public bool gps { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_GPS)]; } }
        public bool optical_flow { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_OPTICAL_FLOW)]; } }
        public bool VISION_POSITION { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_VISION_POSITION)]; } }
        public bool LASER_POSITION { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_LASER_POSITION)]; } }
        public bool GROUND_TRUTH { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_EXTERNAL_GROUND_TRUTH)]; } }


        public bool rate_control { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_ANGULAR_RATE_CONTROL)]; } }
        public bool attitude_stabilization { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_ATTITUDE_STABILIZATION)]; } }
        public bool yaw_position { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_YAW_POSITION)]; } }
        public bool altitude_control { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_Z_ALTITUDE_CONTROL)]; } }
        public bool xy_position_control { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_XY_POSITION_CONTROL)]; } }
        public bool motor_control { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_MOTOR_OUTPUTS)]; } }
        public bool rc_receiver { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_RC_RECEIVER)]; } }
        public bool gyro2 { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_GYRO2)]; } }
        public bool accel2 { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_ACCEL2)]; } }
        public bool mag2 { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_3D_MAG2)]; } }

        

        public bool geofence { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_GEOFENCE)]; } }
        public bool ahrs { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_AHRS)]; } }
        public bool terrain { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_TERRAIN)]; } }
        public bool revthrottle { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_REVERSE_MOTOR)]; } }

        public bool logging { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_LOGGING)]; } }

        public bool PrearmCheck { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_PREARM_CHECK)]; } }
        public bool Battery { get { return bitArray[ConvertValuetoBitmaskOffset((int)MAVSYSSTATUSSENSOR.MAV_SYS_STATUS_SENSOR_BATTERY)]; } }
        


        /// <summary>
        /// Maps a single-bit flag value to the index of that bit by trying every position from 0 to
        /// 31 in turn.
        /// </summary>
        private int ConvertValuetoBitmaskOffset(int input)
        {
            int output = 0;
           
            for (int pos = 0; pos < 32; pos++) 
            {
                // At pos 31 the shift gives int.MinValue, which equals a flag with only the top
                // bit set once that flag is cast to int, so such a flag maps to 31.
                output = 1 << pos;


                if (input == output) 
                {
                    return pos;
                }
            }

            // Zero, or a value with more than one bit set, matches no position and lands here, so
            // its property reads bit 0.
            return 0;
        }

        /// <summary>
        /// Takes the raw unsigned mask; for example, 0x21 sets the bits at positions 0 and 5.
        /// </summary>
        public void SetValue(uint value)
        {
            // The cast keeps the bit pattern in the default unchecked context. A BitArray built
            // from an int array puts the lowest bit at index 0, so its indexes line up with the
            // shifts in ConvertValuetoBitmaskOffset.
            bitArray = new BitArray(new int[] { (int)value });
        }
    }
}
