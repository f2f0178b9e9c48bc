using System;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// What manual control there is on the UAV: the RC receiver, the GCS joystick or nothing,
    /// read against the PX4 setting COM_RC_IN_MODE.
    /// </summary>
    public class ManualControlSource
    {
        /// <summary>
        /// RC_CHANNELS packet age above which the receiver counts as missing
        /// </summary>
        const double RcChannelsTimeoutS = 3.0;

        /// <summary>
        /// How prominently a status line is shown (colours come from ColorTheme)
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// Not a fault: e.g. the joystick is off
            /// </summary>
            Note,
            /// <summary>
            /// Manual control is missing
            /// </summary>
            Warning,
            /// <summary>
            /// Manual control was lost: the red alarm text
            /// </summary>
            Alarm,
            /// <summary>
            /// Condition history: the state as it was meanwhile, not as it is now
            /// </summary>
            History
        }

        /// <summary>
        /// One status line: text and how prominently it is shown
        /// </summary>
        public class Line
        {
            public string Text;
            public Kind Kind;

            public Line(string text, Kind kind)
            {
                Text = text;
                Kind = kind;
            }
        }

        readonly MAVConnection connection;

        public ManualControlSource(MAVConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// PX4 COM_RC_IN_MODE: 0 RC only, 1 joystick only, 2 RC with joystick after an RC
        /// loss, 3 first one, 4 off. -1 unknown.
        /// </summary>
        public int RcInMode
        {
            get
            {
                try
                {
                    // Both a missing key and a null entry leave the mode unknown (-1).
                    if (connection.ParamList.ContainsKey("COM_RC_IN_MODE") && connection.ParamList["COM_RC_IN_MODE"] != null)
                    {
                        // A non-integer value is truncated toward zero. Any read failure also
                        // falls through to -1.
                        return (int)connection.ParamList["COM_RC_IN_MODE"].GetValue();
                    }
                }
                catch { }
                return -1;
            }
        }

        /// <summary>
        /// The GCS joystick path is on
        /// </summary>
        public bool JoystickOn => connection.JoystickOn();

        /// <summary>
        /// The vehicle has a RC receiver with recent channel data
        /// </summary>
        public bool RcReceiverConnected
        {
            get
            {
                MAVCurrentState state = connection.CurrentState;
                // Needs at least one channel and a RC_CHANNELS packet younger than 3 s.
                return state != null && state.RcChannels.Chancount > 0 && (DateTime.Now - state.RcChannelsTime).TotalSeconds < RcChannelsTimeoutS;
            }
        }

        /// <summary>
        /// Status that replaces the alarm while no manual control is active.
        /// </summary>
        public Line Missing()
        {
            // Mode 4 and mode 1 with the joystick off return Note, because no manual input is
            // expected there.
            switch (RcInMode)
            {
                case 0: // RC only
                    return new Line("No RC signal", Kind.Warning);
                case 1: // joystick only
                    return JoystickOn
                        ? new Line("Joystick: PX4 receives no input", Kind.Warning)
                        : new Line("Joystick off: manual modes not possible", Kind.Note);
                // With the joystick on, both sources are reported missing. Without it, the wording
                // depends on whether the receiver itself is present.
                case 2: // RC with joystick failover
                    if (JoystickOn)
                    {
                        return new Line("No manual control: no RC signal, PX4 receives no joystick input", Kind.Warning);
                    }
                    if (!RcReceiverConnected)
                    {
                        return new Line("No manual control: no RC receiver, joystick off", Kind.Warning);
                    }
                    return new Line("No RC signal (joystick off)", Kind.Warning);
                case 3: // first one
                    return new Line("No manual control (the source PX4 took first after boot)", Kind.Warning);
                case 4: // sticks off
                    return new Line("Sticks disabled (COM_RC_IN_MODE 4): manual modes not possible", Kind.Note);
                default: // unsynced or other
                    return new Line("No manual control input", Kind.Warning);
            }
        }

        /// <summary>
        /// The red status line for a manual control loss, with the source - RC, joystick or
        /// manual control when it may be both.
        /// </summary>
        public Line Lost()
        {
            // Mode 4 falls to the default here and still reports a loss, unlike Missing.
            switch (RcInMode)
            {
                case 0: // RC only
                    return new Line("RC lost", Kind.Alarm);
                case 1: // joystick only
                    return JoystickOn
                        ? new Line("Joystick lost: PX4 receives no input", Kind.Alarm)
                        : new Line("Joystick off: no manual control", Kind.History);
                case 2: // RC with joystick failover
                    if (JoystickOn)
                    {
                        return new Line("Manual control lost: no RC signal, PX4 receives no joystick input", Kind.Alarm);
                    }
                    if (!RcReceiverConnected)
                    {
                        return new Line("Manual control lost: no RC receiver, joystick off", Kind.Alarm);
                    }
                    return new Line("RC lost (joystick off)", Kind.Alarm);
                case 3: // first one
                    return new Line("Manual control lost (the source PX4 took first after boot)", Kind.Alarm);
                default:
                    return new Line("Manual control lost", Kind.Alarm);
            }
        }

        /// <summary>
        /// What the source is when manual control comes back
        /// </summary>
        public string RegainedSource()
        {
            switch (RcInMode)
            {
                case 0: // RC only
                    return "RC";
                case 1: // joystick only
                    return "Joystick";
                // A present receiver means it could be the source, so the result names RC or both.
                // The joystick alone is named only when no receiver is seen.
                case 2: // RC with joystick failover
                case 3: // first one
                    if (JoystickOn && !RcReceiverConnected)
                    {
                        return "Joystick";
                    }
                    return JoystickOn ? "Manual control (RC or joystick)" : "RC";
                default: // sticks off or unsynced
                    return "Manual control";
            }
        }

        /// <summary>
        /// Notes about the joystick. The note for a joystick PX4 ignores comes with a red frame.
        /// </summary>
        public string JoystickNote(out bool redFrame)
        {
            redFrame = false;
            if (!JoystickOn)
            {
                return "";
            }
            // Only modes 0 and 4 get the red frame, because there PX4 does not take the joystick
            // at all.
            switch (RcInMode)
            {
                case 0: // PX4 ignores the joystick
                    redFrame = true;
                    return "PX4 does not take the joystick (COM_RC_IN_MODE 0: RC only)";
                case 4:
                    redFrame = true;
                    return "PX4 does not take the joystick (COM_RC_IN_MODE 4: sticks disabled)";
                case 2: // RC first
                    // Without a receiver the joystick is effectively the source, so there is
                    // nothing to note.
                    return RcReceiverConnected ? "PX4 uses the RC while it has a signal; the joystick only after an RC loss" : "";
                case 3: // first one
                    return RcReceiverConnected ? "PX4 keeps the source it took first after boot: RC or joystick" : "";
                default: // joystick only / unsynced
                    return "";
            }
        }
    }
}
