namespace DalraDex
{
    /// <summary>
    /// Holds the camera state that joystick input drives. The mode, tracker, zoom and toggle fields
    /// are written from the joystick callback in CaldeLia.
    /// </summary>
    public class ColibriCamera
    {
       
        /// <summary>
        /// The values are sent as numbers, so the order matters. TRACKING is pinned to 10, leaving
        /// 8 and 9 unused, so adding a member after PTC must not take 10.
        /// </summary>
        public enum NvSystemModes
        {
            STOW = 0,
            PILOT,
            HOLD_COORDINATE,
            OBSERVATION,
            LOCAL_POSITION,
            GLOBAL_POSITION,
            GRR,
            PTC,
            TRACKING = 10,
        };


        public float camYaw = 0;
        public float camPitch = 0;
        public float camFOV = 0;

        public bool ZoomInState = false;
        public bool ZoomOutState = false;
        public bool SetIrDayStatus = false;
        public bool SetIrHotStatus = false;
        public bool SetRecordStatus = false;
        public bool SetDerotation = false;
        public int ThermalColorType = 0;
        public int SharpnessDay;
        public int SharpnessIR;



        /// <summary>
        /// Starts in OBSERVATION, which is the entry point of the mode cycle driven by button slot
        /// 10.
        /// </summary>
        private NvSystemModes camera_Mode = NvSystemModes.OBSERVATION;
		public NvSystemModes CameraMode { 
			get { return camera_Mode; }
			// Assigns only when the value changes; setting the current mode again does nothing.
			set { if (value != camera_Mode)
				{
					camera_Mode = value;

				} } 
		}

        public bool TrackerEnabled = false;
		public int MavTrackerMode = 1;
    
		/// <summary>
		/// Saved and restored as "PilotAngle" in the XML configuration.
		/// </summary>
		public float PilotAngle = -35;

   

    }


}
