/*
 * Plain holders for joystick settings and live values. JoystickControl keeps 16 button slots
 * mapped to their own index and turns a sensitivity step into a multiplier. JoystickState keeps 32
 * slots plus the axis indices, reverses, sensitivity and dead zone that CaldeLia reads, updates
 * and saves.
 */
namespace DalraDex
{
    public class JoystickControl
    {
        public ushort m_iJoystickPitch { get; set;  }
        public ushort m_iJoystickRoll {get; set;}
        public short m_iJoystickRollReverse = -1;
        public short m_iJoystickPitchReverse = -1;
        public float m_iSensitivity = 32;

        public int[] m_iJoystickButtonsSelect = new int[16];
        public int[] m_iJoystickButtonsStatus = new int[16];

        public JoystickControl()
        {
            for(int i=0; i<m_iJoystickButtonsSelect.Length; i++)
            {
                m_iJoystickButtonsSelect[i] = i;
            }
        }

        public float GetSensitivity(int step)
        {
            float[] sens_list = { 0.02f,0.05f, 0.1f, 0.2f, 0.5f, 0.8f, 1.0f, 1.2f, 1.5f, 2.0f, 3.0f, 4.0f, 6.0f, 8.0f, 12.0f, 16.0f, 20.0f, 24.0f, 28.0f, 32.0f };
            // Valid steps are 1 to 19; step 3 gives 0.2. Step 0, negatives and 20 or more return
            // 0.
            if(step <=0 || step >= sens_list.Length) { return 0; }
            return (float)sens_list[step];
        }
    }

    /// <summary>
    /// Holds the joystick settings and state that CaldeLia reads and updates on each device event.
    /// </summary>
    public class JoystickState
    {
        public int m_iJoystickAxisX = 0;
        public int m_iJoystickAxisY = 1;
        public int m_iJoystickAxisZ = 2;


        public ushort m_iJoystickPitch { get; set; }
        public ushort m_iJoystickRoll { get; set; }
        public ushort m_iJoystickZoom { get; set; }
        /// <summary>
        /// Multiplies the offset axis in scaleJoystickInput; the default -1 inverts the axis.
        /// </summary>
        public short m_iJoystickRollReverse = -1;
        public short m_iJoystickPitchReverse = -1;
        public short m_iJoystickZoomReverse = -1;

        public bool m_joystickZoomAxisEnabled = false;

        public bool m_joystickZoomAxisAnalogEnabled = false;

        public float m_iSensitivity = 32;
        public float m_iDeadZone = 0.1f;


        /// <summary>
        /// Select maps a function slot to a button index; Status holds each button's value from the
        /// previous event for edge detection.
        /// </summary>
        public int[] m_iJoystickButtonsSelect = new int[32];
        public int[] m_iJoystickButtonsStatus = new int[32];


        public JoystickState()
        {
            for (int i = 0; i < m_iJoystickButtonsSelect.Length; i++)
            {
                // Every function slot starts mapped to the last button, 31, until a configuration
                // assigns one.
                m_iJoystickButtonsSelect[i] = m_iJoystickButtonsSelect.Length- 1;
            }

            
        }
    }
}
