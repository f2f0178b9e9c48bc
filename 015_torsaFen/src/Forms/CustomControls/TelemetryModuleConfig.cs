using System;
using System.Collections.Generic;
using torsaFen.Forms.CustomControls;
using MavLinkNet;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Outer keys are names passed to the TelemetryModule constructor. Inner keys are property
    /// names, and their values go through Convert.ChangeType.
    /// </summary>
    public static class TelemetryModuleConfig
	{
		/// <summary>
		/// Index of selected telemetry unit
		/// </summary>
		private static int untisTypeIndex = MainView.untisTypeIndex;


		/// <summary>
		/// Vehicle ground speed treshold
		/// </summary>
		/// <param name="instance">instance to be checked</param>
		/// <returns></returns>
		private static (string, float) CheckVehicleGroundSpeed(TelemetryModule instance)
		{

			// check if we should use "plane mode"
			if (MainView.MavConnection.CurrentState.VehicleVTOL_Status != MavVtolState.Fw)
			{
				// not Plane mode - no need to check
				return ("", float.NaN);
			}

			// check "plane" MIN treshold
			if (instance.Tresholds.ContainsKey("TresholdPlaneMin") && instance.GetDecimalValue() <= Convert.ToSingle(instance.Tresholds["TresholdPlaneMin"]))
			{
				// Only reached in fixed-wing state, when ground speed is at or below
				// TresholdPlaneMin (2 in this config). Any other state returns an empty name. The
				// threshold is returned as NaN.
				return ("TresholdPlaneMin", float.NaN);
			}

			// no need to check due to any reason
			return ("", float.NaN);
		}
		/// <summary>
		/// Configuration Dictionary for telemetry modules
		/// </summary>
		public static Dictionary<string, object> telemetryModuleConfigs = new Dictionary<string, object>
		{
			// Flight data
			{ 
				"VehicleGroundSpeed",
				new Dictionary<string, object>
				{
					{ "Description", "Ground Speed" },
					{ "MeasurementType",  Utilities.MeasurementType.speed},
					{ "Tresholds",  new Dictionary<string, object>
						{
							{ "CheckTresholds", (Func<TelemetryModule, (string, float)>) CheckVehicleGroundSpeed },
							{ "TresholdPlaneMin", 2 }
						} 
					}
				}
			},
			{
				"Altitude",
				new Dictionary<string, object>
				{
					{ "Description", "Altitude" },
					{ "Decimals",  2 },
					{ "MeasurementType",  Utilities.MeasurementType.height },
					{ "TresholdMin", 10.0f },
					{ "TresholdMax", 5000.0f },
				}
			},
			{
				"VehicleBatteryCurrent",
				new Dictionary<string, object>
				{
					{ "Description", "Battery Current" },
					{ "Decimals",  1 },
					{ "MeasurementType",  Utilities.MeasurementType.amperage },
					{ "TresholdMax", 200.0f },
				}
			},
		};

	}
}
