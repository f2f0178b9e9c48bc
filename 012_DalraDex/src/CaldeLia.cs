/*
 * Turns joystick device events into camera state changes, and saves and loads the joystick mapping
 * and tuning as XML. GetJoystickInfo is the device callback. It passes three axes through
 * scaleJoystickInput into the shared JoystickState, then finds button presses by comparing each
 * event's buttons with the copy kept from the previous event. Those presses set zoom, toggle,
 * record, tracker and mode fields on the shared ColibriCamera, and gotJoystickUpdate is raised at
 * the end of every callback. SaveConfiguration and RestoreConfiguration use the same element names
 * under the user's Personal folder, and both recompute the derived Decelerate_Roll and
 * Decelerate_Pitch factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Xml;
using JoystickControlApi;

namespace DalraDex
{
	public enum NvCommands
	{
		Set_System_Mode,
		Take_Snapshot,
		Set_Rec_State,
		Set_Sensor,
		Set_FOV,
		Set_Sharpness,
		Set_Gimbal,
		Do_BIT,
		Set_IR_Polarity,
		Set_SingleYaw_Mode,
		Set_Follow_Mode,
		Do_NUC,
		Set_Report_Frequency,
		Clear_Retract_Lock,
		Set_System_Time,
		Set_IR_Color,
		Set_Joystick_Mode,
		Set_Gnd_Crossing_Alt,
		Set_Roll_Derotation,
		Set_Laser,
		Reboot_System,
		Reconfigure_Video_BitRate,
		Set_Tracking_Icon,
		Set_Zoom,
		Freeze_Video,
		Reserved,
		PilotView
	}


	public class CaldeLia
	{
		

		/// <summary>
		/// Device interface used by the ID setters, GetJoyName and StopJoystickThread; each of them
		/// copes with it being null.
		/// </summary>
		private IJoystickControl joystickControl = null;
		private Thread m_oThread = null;

		/// <summary>
		/// Kept apart from the device object so the chosen ID survives when no device is open; it
		/// is saved as joyId.
		/// </summary>
		private int JoystickID = 0;
		public int XboxJoystickId = 0;

		/// <summary>
		/// Picks the label format in GetName (1, 2 or 3, anything else "n/a") and is saved as
		/// input_mode.
		/// </summary>
		public int InputMode = 0;

		/// <summary>
		/// Values are slots in Joystick.m_iJoystickButtonsSelect, not button numbers. Slot 3 is
		/// skipped, and slots 6, 9 and 10 are used by literal number in GetJoystickInfo.
		/// </summary>
		public enum JoystickFunctionIndex
		{
			ZOOM_IN = 0,
			ZOOM_OUT,
			DAY_IR,
			// reserved
			BW_HOT_Switch = 4
		};


		public bool JoystickThreadRunning { get; set; }

		public int getUsbJoysticks()
		{
			try
			{
				// Returns -1 when counting throws, so a failure can be told apart from zero
				// devices.
				return JoystickControlUSB.getJoysticksCount();
			}
			catch { }
			return -1;

		}

		public void setUsbJoystickId(UInt32 joyId)
		{
			// The ID is stored before the cast, so it is kept even when the device is null or not
			// a USB device and the cast throws inside the ignored try.
			JoystickID = (int)joyId;
			try
			{
				((JoystickControlUSB)joystickControl).m_oJoyId = joyId;
			}
			catch { }
		}

		public void setXboxJoystickId(UInt32 joyId)
		{
			try
			{
				// The assignment comes before the cast, so the Xbox ID is kept even when the
				// device is missing or of another type.
				XboxJoystickId = (int)joyId;
				((JoystickControlX)joystickControl).m_oJoyId = joyId;

			}
			catch { }
		}

		public int GetJoystickID()
		{
			return JoystickID;
		}

		public int GetXboxJoystickId()
		{
			return XboxJoystickId;
		}

		public ColibriCamera Camera = new ColibriCamera();

		public JoystickState Joystick = new JoystickState();

		public bool DoAutoTracking = true;

		public float getCameraPitch
		{
			get
			{
				return Camera.camYaw;
			}
		}

		public float getCameraRoll
		{
			get
			{
				return Camera.camPitch;
			}
		}

		public float getCameraFOV
		{
			get
			{
				return Camera.camFOV;
			}

		}

		public string PELCO_Port { get; set; } = "COM3";

		public CaldeLia()
		{
			// Replaces the property initializer, so a new instance starts on COM1, not COM3.
			PELCO_Port = "COM1";
			InputMode = 0;
			JoystickThreadRunning = false;
		}




		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
		public void StopJoystickThread()
		{
			JoystickThreadRunning = false;

			if (m_oThread != null)
			{
				m_oThread.Abort();
			}

			Thread.Sleep(100);

			if (joystickControl != null)
			{
				// Closing and unsubscribing are tried separately, so a failure while closing the
				// port still detaches GetJoystickInfo.
				try
				{
					joystickControl.CloseInputPort();
				}
				catch { }
				try
				{
					joystickControl.JoystickInfo -= GetJoystickInfo;
				}
				catch { }
			}


		}

		/// <summary>
		/// Maps a raw axis centred at 128 to a command from 0 to 1023 centred at 512. The offset is
		/// multiplied by reverse, a signed square divided by 8 is added so output grows faster
		/// toward the ends, and the sum is scaled by sensitivity/128 and clamped to -512..511
		/// before the offset. Sensitivity 32, raw 192, reverse -1: -64, square term -512,
		/// (-576)*32/128 = -144, result 368. Raw 255, reverse 1: 127+2016 = 2143, scaled 535,
		/// clamped 511, result 1023. Raw 128 gives 512.
		/// </summary>
		public static ushort scaleJoystickInput(short axisState, short reverse, float sensitivity, float dead_zone = 0.07f)
		{
			
			int iInput = axisState;

			iInput = (iInput - 128) * reverse;

			int input_with_deadzone = iInput * Math.Abs(iInput) / 8;

			// output will be passed on to the control server. Here, it is adjusted for sensitivitt, and to conform with maximim tranmissible value
			iInput = (int)((((float)(iInput)) + input_with_deadzone) * sensitivity / 128.0);

			// ensure the limit on the absolute value allowed
			if (iInput > 511)
				iInput = 511;
			else if (iInput < -512)
				iInput = -512;

			// The dead zone is tested on the scaled integer, so it is in output units; with the
			// default 0.07, only an output of exactly 0 matches.
			if (Math.Abs(iInput) < dead_zone)
			{
				iInput = 0;
			}

			iInput += 512;

			return (ushort)iInput;
		}

		public event EventHandler gotJoystickUpdate;
		public event EventHandler joystickDisconnected;

		/// <summary>
		/// A true a_iStatus carries a fresh reading; false means the device was lost. Buttons use
		/// rising edges: a function fires only when its mapped button reads 1 now and the stored
		/// status from the previous event is 0, so holding a button does not repeat it.
		/// </summary>
		private void GetJoystickInfo(Object sender, JoystickControlEventArgs e, bool a_iStatus)
		{
			if (a_iStatus == true)
			{
				// The configured axis indices choose which device axes drive roll, pitch and zoom;
				// all three share one sensitivity and one dead zone.
				Joystick.m_iJoystickRoll = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisX], Joystick.m_iJoystickRollReverse, Joystick.m_iSensitivity, Joystick.m_iDeadZone);
				Joystick.m_iJoystickPitch = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisY], Joystick.m_iJoystickPitchReverse, Joystick.m_iSensitivity, Joystick.m_iDeadZone);

				Joystick.m_iJoystickZoom = scaleJoystickInput((short)e.m_deviceInfo.m_axis[Joystick.m_iJoystickAxisZ], Joystick.m_iJoystickZoomReverse, Joystick.m_iSensitivity, Joystick.m_iDeadZone);

				// The length guard skips a function whose mapped button lies past the stored
				// status array. Zoom in is held: it turns true on press and false on the first
				// event after release.
				if (Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_IN] < Joystick.m_iJoystickButtonsStatus.Length)
				{
					if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_IN]] == 1)
					{
						if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_IN]] == 0)
						{
							Camera.ZoomInState = true;
						}
					}
					else if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_IN]] == 1)
					{
						Camera.ZoomInState = false;
					}
				}

				if (Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_OUT] < Joystick.m_iJoystickButtonsStatus.Length)
				{
					if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_OUT]] == 1)
					{
						if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_OUT]] == 0)
						{
							Camera.ZoomOutState = true;
						}
					}
					else if (Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.ZOOM_OUT]] == 1)
					{
						Camera.ZoomOutState = false;
					}
				}



				if (Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.DAY_IR] < Joystick.m_iJoystickButtonsStatus.Length)
				{
					// The Day/IR and hot switches flip once per press; releasing them changes
					// nothing.
					if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.DAY_IR]] == 1 && Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.DAY_IR]] == 0)
					{
						Camera.SetIrDayStatus = !Camera.SetIrDayStatus;
					}
					

				}

				if (Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.BW_HOT_Switch] < Joystick.m_iJoystickButtonsStatus.Length)
				{
					if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.BW_HOT_Switch]] == 1 && Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[(int)JoystickFunctionIndex.BW_HOT_Switch]] == 0)
					{
						Camera.SetIrHotStatus = !Camera.SetIrHotStatus;
					}


				}

				


				// Slots 6, 9 and 10 are read without the length guard used above. Slot 6 toggles
				// recording.
				if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[6]] == 1 && Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[6]] == 0)
				{
					Camera.SetRecordStatus = !Camera.SetRecordStatus;
				}


				// Slot 9 only arms the tracker; the next slot 10 press uses it and then clears it.
				if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[9]] == 1 && Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[9]] == 0)
				{
					Camera.TrackerEnabled = true;
				}
				

				// Slot 10 cycles modes. With the tracker armed it goes straight to OBSERVATION;
				// otherwise it steps OBSERVATION to STOW to PILOT to OBSERVATION, and any other
				// mode, such as TRACKING, goes back to OBSERVATION. From STOW, two presses give
				// PILOT, then OBSERVATION.
				if (e.m_deviceInfo.m_aButtons[Joystick.m_iJoystickButtonsSelect[10]] == 1 && Joystick.m_iJoystickButtonsStatus[Joystick.m_iJoystickButtonsSelect[10]] == 0)
				{
					if(Camera.TrackerEnabled) {
						Camera.CameraMode = ColibriCamera.NvSystemModes.OBSERVATION;
					} else {
						if (Camera.CameraMode == ColibriCamera.NvSystemModes.OBSERVATION) {
							Camera.CameraMode = ColibriCamera.NvSystemModes.STOW;
						} else if (Camera.CameraMode == ColibriCamera.NvSystemModes.STOW) {
							Camera.CameraMode = ColibriCamera.NvSystemModes.PILOT;
						} else {
							Camera.CameraMode = ColibriCamera.NvSystemModes.OBSERVATION;
						}
					}
					Camera.TrackerEnabled = false;
				}
			

				// Saves this event's buttons as the previous state for the next event. This must
				// run after every edge check above, or each press would compare against itself and
				// never fire.
				Array.Copy(e.m_deviceInfo.m_aButtons, Joystick.m_iJoystickButtonsStatus, Joystick.m_iJoystickButtonsStatus.Length);

			}
			else
			{
				// 512 is the centred output of scaleJoystickInput; zoom keeps its last value.
				Joystick.m_iJoystickPitch = 512;
				Joystick.m_iJoystickRoll = 512;

				if(joystickDisconnected != null)
					joystickDisconnected(this, null);
			}

			// Raised after both branches with null arguments, so listeners hear of fresh readings
			// and of loss alike.
			if (gotJoystickUpdate != null)
				gotJoystickUpdate(this, null);



		}


		public string GetName()
		{
			switch (InputMode)
			{
				case 1:
					// InputMode 1 with JoystickID 2 gives "Joystick 2"; mode 3 with Xbox ID 0
					// gives "GamePad0".
					return string.Format("Joystick {0}", JoystickID);
				case 2:
					return "Joystick " + PELCO_Port;
				case 3:
					return string.Format("GamePad{0}", XboxJoystickId);
				default:
					return "n/a";
			}

		}

		public string GetJoyName()
		{
			// Returns an empty string when no device object is held.
			if (joystickControl != null)
				return joystickControl.GetName();
			
				return "";
		}


		public float GetPilotAngle()
		{
			return Camera.PilotAngle;
		}


        public int MaxRepositionDistance = 50;

        public int Decelerate_from_AGL = 300;

        public int Decelerate_Roll_to_half_at = 1500;

        public int Decelerate_Pitch_to_half_at = 1500;

        /// <summary>
        /// Derived, not saved: each factor is -0.5 / (its half_at value - Decelerate_from_AGL).
        /// With 1500 and 300 that is -0.5/1200, about -0.000417, which replaces the initial 0.0005
        /// once a save or restore runs. Equal values give a zero divisor and a float result of
        /// negative infinity.
        /// </summary>
        public float Decelerate_Roll = 0.0005f;

        public float Decelerate_Pitch = 0.0005f;

        /// <summary>
        /// Writes to Personal folder/appName/filename, creating the folder if needed and
        /// overwriting the file. The root JoystickChannels holds command_0 to command_31, one per
        /// button-select slot, then one element per setting; these names must match the tests in
        /// RestoreConfiguration.
        /// </summary>
        public void SaveConfiguration(string filename, string appName = "torsaFen")
		{


			string filepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			String targetAppData = Path.Combine(filepath, appName);

			Directory.CreateDirectory(targetAppData);


			string FullAppPath = Path.Combine(targetAppData, filename);

			//Create the writter
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;

			using (XmlWriter writer = XmlWriter.Create(FullAppPath, settings))
			{



				writer.WriteStartElement("JoystickChannels");

				for (int i = 0; i < Joystick.m_iJoystickButtonsSelect.Length; i++)
				{
			
					writer.WriteElementString("command_" + i.ToString(), Joystick.m_iJoystickButtonsSelect[i].ToString());
			
				}

				writer.WriteElementString("input_mode", InputMode.ToString());
				writer.WriteElementString("pelco_com", PELCO_Port);

				writer.WriteElementString("color_mode", Camera.ThermalColorType.ToString());
				writer.WriteElementString("sharpness_day_mode", Camera.SharpnessDay.ToString());
				writer.WriteElementString("sharpness_ir_mode", Camera.SharpnessIR.ToString());


				writer.WriteElementString("roll_reverse", Joystick.m_iJoystickRollReverse.ToString());
				writer.WriteElementString("pitch_reverse", Joystick.m_iJoystickPitchReverse.ToString());
				writer.WriteElementString("zoom_reverse", Joystick.m_iJoystickZoomReverse.ToString());

				writer.WriteElementString("zoom_axis_enabled", Joystick.m_joystickZoomAxisEnabled.ToString());

				writer.WriteElementString("zoom_axis_analog_enabled", Joystick.m_joystickZoomAxisAnalogEnabled.ToString());

				writer.WriteElementString("sensitivity", Joystick.m_iSensitivity.ToString());
				writer.WriteElementString("dead_zone", Joystick.m_iDeadZone.ToString());

				writer.WriteElementString("m_iJoystickAxisX", Joystick.m_iJoystickAxisX.ToString());
				writer.WriteElementString("m_iJoystickAxisY", Joystick.m_iJoystickAxisY.ToString());
				writer.WriteElementString("m_iJoystickAxisZ", Joystick.m_iJoystickAxisZ.ToString());

				writer.WriteElementString("joyId", JoystickID.ToString());
				writer.WriteElementString("xbox_joyId", XboxJoystickId.ToString());

				writer.WriteElementString("doAutoTracking", DoAutoTracking.ToString());

				writer.WriteElementString("PilotAngle", Camera.PilotAngle.ToString());
                writer.WriteElementString("MaxRepositionDistance", MaxRepositionDistance.ToString());

                writer.WriteElementString("Decelerate_from_AGL", Decelerate_from_AGL.ToString());

                writer.WriteElementString("Decelerate_Roll_to_half_at", Decelerate_Roll_to_half_at.ToString());
                // Saving also refreshes both derived factors from the values just written.
                Decelerate_Roll = -0.5f / (Decelerate_Roll_to_half_at - Decelerate_from_AGL);

                writer.WriteElementString("Decelerate_Pitch_to_half_at", Decelerate_Pitch_to_half_at.ToString());
                Decelerate_Pitch = -0.5f / (Decelerate_Pitch_to_half_at - Decelerate_from_AGL);

                writer.WriteEndElement();
				writer.Flush();
				writer.Close();

			}

		}


		/// <summary>
		/// A missing file is created from the current in-memory values and nothing is read; an
		/// empty file returns with no change. Otherwise elements are matched by name in any order,
		/// and settings absent from the file keep their current value.
		/// </summary>
		public void RestoreConfiguration(string filename, string appName = "torsaFen")
		{
			string filepath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);


			String targetAppData = Path.Combine(filepath, appName);


			string FullAppPath = Path.Combine(targetAppData, filename);

			if (!File.Exists(FullAppPath))
			{
				SaveConfiguration(filename, appName);
				return;
			}

			FileInfo fi = new FileInfo(FullAppPath);

			if (fi.Length == 0)
			{
				return;
			}


			//Create the reader
			using (XmlReader reader = XmlReader.Create(FullAppPath))
			{


				try
				{
					// After each matched start element, reader.Read() steps onto its text node,
					// whose Value is parsed. TryParse writes 0 or false on failure, so a malformed
					// value resets that setting. Any XML error ends the loop in the outer catch,
					// and settings already read stay applied.
					while (reader.Read())
					{
						if (reader.IsStartElement())
						{
							// Contains is used and this branch is tested first, so any element
							// name holding "command" is treated as a button slot.
							if (reader.Name.Contains("command"))
							{
								try
								{
									int index;
									// The slot is the text after the underscore: command_7 gives
									// 7, and an unparsable suffix gives slot 0. The button index
									// is clamped to 0..31 (status length minus one), so 40 becomes
									// 31. A slot outside the select array throws and is only
									// logged.
									int.TryParse(reader.Name.Remove(0, reader.Name.IndexOf('_') + 1), out index);

									reader.Read();
									int val;
									int.TryParse(reader.Value, out val);

									if (val >= Joystick.m_iJoystickButtonsStatus.Length)
										val = Joystick.m_iJoystickButtonsStatus.Length - 1;
									if (val < 0)
										val = 0;

									Joystick.m_iJoystickButtonsSelect[index] = val;

								}
								catch
								{
									Console.WriteLine("Config Item " + reader.Name + " parsing failed");
								}


							}
							else if (reader.Name.Contains("input_mode"))
							{
								reader.Read();
								int.TryParse(reader.Value, out InputMode);
							}
							else if (reader.Name.Contains("pelco_com"))
							{
								reader.Read();
								PELCO_Port = reader.Value;
							}
							else if (reader.Name.Contains("color_mode"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Camera.ThermalColorType);
							}
							else if (reader.Name.Contains("sharpness_day_mode"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Camera.SharpnessDay);
							}
							else if (reader.Name.Contains("sharpness_ir_mode"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Camera.SharpnessIR);
							}
							else if (reader.Name.Contains("roll_reverse"))
							{
								reader.Read();
								short.TryParse(reader.Value, out Joystick.m_iJoystickRollReverse);

							}
							else if (reader.Name.Contains("pitch_reverse"))
							{
								reader.Read();
								short.TryParse(reader.Value, out Joystick.m_iJoystickPitchReverse);
							}
							else if (reader.Name.Contains("zoom_reverse"))
							{
								reader.Read();
								short.TryParse(reader.Value, out Joystick.m_iJoystickZoomReverse);
							}
							else if (reader.Name.Contains("zoom_axis_enabled"))
							{
								reader.Read();
								bool.TryParse(reader.Value, out Joystick.m_joystickZoomAxisEnabled);
							}
							else if (reader.Name.Contains("zoom_axis_analog_enabled"))
							{
								reader.Read();
								bool.TryParse(reader.Value, out Joystick.m_joystickZoomAxisAnalogEnabled);
							}
							else if (reader.Name.Contains("sensitivity"))
							{
								reader.Read();
								float.TryParse(reader.Value, out Joystick.m_iSensitivity);
							}
							else if (reader.Name.Contains("dead_zone"))
							{
								reader.Read();
								float.TryParse(reader.Value, out Joystick.m_iDeadZone);
							}
							else if (reader.Name.Contains("m_iJoystickAxisX"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Joystick.m_iJoystickAxisX);
							}
							else if (reader.Name.Contains("m_iJoystickAxisY"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Joystick.m_iJoystickAxisY);
							}
							else if (reader.Name.Contains("m_iJoystickAxisZ"))
							{
								reader.Read();
								int.TryParse(reader.Value, out Joystick.m_iJoystickAxisZ);
							}
							else if (reader.Name.Equals("joyId"))
							{
								reader.Read();
								int.TryParse(reader.Value, out JoystickID);
							}
							else if (reader.Name.Equals("xbox_joyId"))
							{
								reader.Read();
								int.TryParse(reader.Value, out XboxJoystickId);
							}
							else if (reader.Name.Contains("doAutoTracking"))
							{
								reader.Read();
								bool.TryParse(reader.Value, out DoAutoTracking);
							}
							else if (reader.Name.Contains("PilotAngle"))
							{
								reader.Read();
								float.TryParse(reader.Value, out Camera.PilotAngle);
							}
                            else if (reader.Name.Contains("MaxRepositionDistance"))
                            {
                                reader.Read();
                                int.TryParse(reader.Value, out MaxRepositionDistance);
                            }
                            else if (reader.Name.Contains("Decelerate_from_AGL"))
                            {
                                reader.Read();
                                int.TryParse(reader.Value, out Decelerate_from_AGL);
                            }
                            else if (reader.Name.Contains("Decelerate_Roll_to_half_at"))
                            {
                                reader.Read();
                                int.TryParse(reader.Value, out Decelerate_Roll_to_half_at);
                                // Uses Decelerate_from_AGL as held at this point; the saved file
                                // places that element earlier, so its restored value is the one
                                // used.
                                Decelerate_Roll = -0.5f / (Decelerate_Roll_to_half_at - Decelerate_from_AGL);
                            }
                            else if (reader.Name.Contains("Decelerate_Pitch_to_half_at"))
                            {
                                reader.Read();
                                int.TryParse(reader.Value, out Decelerate_Pitch_to_half_at);
                                Decelerate_Pitch = -0.5f / (Decelerate_Pitch_to_half_at - Decelerate_from_AGL);
                            }
                        }
					}

				}
				catch
				{
				}
			}


		}



	}

}
