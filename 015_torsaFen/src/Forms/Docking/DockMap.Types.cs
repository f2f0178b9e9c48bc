/*
 * Declares the nested types DockMap uses for pending loiter commands, route events, planner tool
 * choices and follow modes. It also holds a static Default class whose properties read loiter
 * settings from the connected vehicle's parameter list. Each property falls back to a fixed value
 * when there is no connection, no list or no key.
 */
using DarkUI.Docking;
using System;
using System.Collections.Generic;
using Utilities;

namespace torsaFen.Forms.Docking
{
    public partial class DockMap : DarkDocument
    {
        private class PendingLoiterCommand
        {
            public double Lat;
            public double Lng;
            public float Radius;
            public string Name;
            public DateTime SentAt;
        }

        public class FlightRouteEventArgs : EventArgs
        {
            public List<PointLatLngAlt> Route { get; set; }
        }

        #region PlannerTools

        public enum GdPlannerTools
        {
            WAYPOINT,
            TAKEOFF,
            LOITER,
            SURVEY_GRID_PATTERN,
            LAND,
            CORRIDOR_PATTERN,
            POI,
            GEOFENCE,
            GEOFENCE_CIRCLE,
            RALLY,
            DO_SET_CAM_TRIGG_DIST
        }
        #endregion

        public enum Follow_UAV
        {
            NotFollow,
            FollowUav,
            UavInCenter,
            /// <summary>
            /// Off shares the value of NotFollow, so both names compare equal and either name may
            /// come back from ToString.
            /// </summary>
            Off = NotFollow,
        }
    }

    public static class Default
    {
        public static int LoiterRadius
        {
            get
            {
                // Checks the connection, then its parameter list, then the key, so a missing piece
                // returns the fallback instead of throwing.
                if (MainView.MavConnection != null && MainView.MavConnection.ParamList != null && MainView.MavConnection.ParamList.ContainsKey("NAV_LOITER_RAD"))
                {
                    return (int)MainView.MavConnection.ParamList["NAV_LOITER_RAD"];
                }
                else
                {
                    return 80;
                }
            }
        }

        public static int AglAltitude
        {
            get
            {
                if (MainView.MavConnection != null && MainView.MavConnection.ParamList != null && MainView.MavConnection.ParamList.ContainsKey("NAV_MIN_LTR_ALT"))
                {
                    // Clamps the vehicle value to at least 40: a parameter of 25 gives 40, and 60
                    // gives 60.
                    if ((int)MainView.MavConnection.ParamList["NAV_MIN_LTR_ALT"] < 40)
                    {
                        return 40;
                    }
                    else
                    {
                        return (int)MainView.MavConnection.ParamList["NAV_MIN_LTR_ALT"];
                    }
                }
                else
                {
                    return 40;
                }
            }
        }

        public const float Figure8MinorRadius = 60.0f;

        /// <summary>
        /// Unlike Figure8MinorRadius, this is a mutable static field, so any code that assigns it
        /// changes the default for all later readers.
        /// </summary>
        public static int Figure8Radius = 170;
    }
}
