/*
 * Builds a fixed takeoff, loiter and landing route around a home point by chaining relative
 * positions with newpos. The takeoff leg is appended through DockMap.AddWPToMap in flight order,
 * while the landing approach and a climbing orbit are placed with Mission.InsertWaypointBefore,
 * each point computed from the previous one. The turn direction flips the sign of every heading
 * change, and per-leg height changes come from rates derived from the requested loiter altitude.
 */
using torsaFen.Forms.Docking;
using GMap.NET;
using System;
using System.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    public class MissionWizard
    {
        private DockMap _dockMap;
        private Mission _mission;

        /// <param name="dockMap">Reference to the mapping window in torsaFen</param>
        /// <param name="mission">Mission being planned</param>
        public MissionWizard(DockMap dockMap, Mission mission)
        {
            _dockMap = dockMap;
            _mission = mission;
        }


        //Deconflicted Loiter Path
        public void DoMissionWizardLoiterTemplate1(PointLatLng homeLocation, double takeoffLandBearing_deg, double loiter_altitude_m, bool clockwiseTurn)
        {
            double alt, dist;

            // Number of orbit slices in the tower path. The loop below inserts this many points,
            // and the per-slice distance divides half a circle of radiusLoiter by it.
            int altdiv = 4; // *
            int radiusLoiter = 150; // m

            // Climb per metre flown, spread over half a loiter circle plus 450 m of straight legs
            // and capped at 0.1. For example, a 100 m loiter gives 65 / 921.2 ≈ 0.071, and at or
            // below 35 m the rate is zero or negative.
            double vertical_climbrate_m_per_m = Math.Min((loiter_altitude_m - 35) / ((Math.PI * radiusLoiter) + 250 + 200), 0.1);
            // Uses the same numerator over 700 m, the sum of the 200, 150 and 350 m takeoff legs,
            // so a 100 m loiter gives about 0.093.
            double towerDeclimbrate_m_per_m = Math.Min((loiter_altitude_m - 35) / 700, 0.1);

            // This is +1 for clockwise and −1 otherwise, and every heading offset is multiplied by
            // it so the route mirrors.
            double cw_slice = clockwiseTurn ? 1 : -1;

            PointLatLngAlt home = new PointLatLngAlt(homeLocation.Lat, homeLocation.Lng, 0);
            double comp_bearing = takeoffLandBearing_deg;

            #region Takeoff Path

            double desired_heading_at_takeoff = comp_bearing;
            PointLatLngAlt takeoffPoint = home.newpos(desired_heading_at_takeoff, 150, 35);

            // takeoff point 150m off home in desired takeoff path

            _dockMap.AddWPToMap(takeoffPoint.Lat, takeoffPoint.Lng, (int)takeoffPoint.Alt, DockMap.GdPlannerTools.TAKEOFF);

            // keep flying straight and climb
            desired_heading_at_takeoff += 0 * cw_slice;
            dist = 200;
            alt = dist * towerDeclimbrate_m_per_m;
            PointLatLngAlt firstWPafterTakeOff = takeoffPoint.newpos(desired_heading_at_takeoff, dist, alt);
            _dockMap.AddWPToMap(firstWPafterTakeOff.Lat, firstWPafterTakeOff.Lng, (int)firstWPafterTakeOff.Alt, DockMap.GdPlannerTools.WAYPOINT);

            // turn 90deg and keep climbing
            desired_heading_at_takeoff += 90 * cw_slice;
            dist = 150;
            alt = dist * towerDeclimbrate_m_per_m;
            firstWPafterTakeOff = firstWPafterTakeOff.newpos(desired_heading_at_takeoff, dist, alt);
            _dockMap.AddWPToMap(firstWPafterTakeOff.Lat, firstWPafterTakeOff.Lng, (int)firstWPafterTakeOff.Alt, DockMap.GdPlannerTools.WAYPOINT);

            // turn 90deg again and loiter at the desired altitude
            desired_heading_at_takeoff += 90 * cw_slice;
            dist = 350;
            alt = dist * towerDeclimbrate_m_per_m;
            // loiter wp alt=loiter alt for easier handling
            firstWPafterTakeOff = firstWPafterTakeOff.newpos(desired_heading_at_takeoff, dist, alt);
            _dockMap.AddWPToMap(firstWPafterTakeOff.Lat, firstWPafterTakeOff.Lng,
                (int)loiter_altitude_m, DockMap.GdPlannerTools.LOITER, 300, param3: radiusLoiter);

            // do 20m extra flight
            desired_heading_at_takeoff -= 90 * cw_slice;
            dist = 20;

            // Only the position is needed here: the alt argument is 0, and the point is first
            // added to the map and then passed to InsertWaypointBefore.
            firstWPafterTakeOff = firstWPafterTakeOff.newpos(desired_heading_at_takeoff, dist, 0);

            // Insert a land start marker before this waypoint
            _dockMap.AddWPToMap(firstWPafterTakeOff.Lat, firstWPafterTakeOff.Lng, (int)firstWPafterTakeOff.Alt, DockMap.GdPlannerTools.WAYPOINT);
            Int32 loiterTurns = _mission.InsertWaypointBefore(firstWPafterTakeOff);
            _mission.ModifyCommand(loiterTurns, 189);
            //creates a overshoot
            desired_heading_at_takeoff += 0 * cw_slice;
            dist = 200;
            // The negated climb rate yields a negative alt argument for the overshoot leg, for
            // example 200 × −0.071 ≈ −14 for a 100 m loiter.
            alt = dist * -vertical_climbrate_m_per_m;
            firstWPafterTakeOff = firstWPafterTakeOff.newpos(desired_heading_at_takeoff, dist, alt);
            _dockMap.AddWPToMap(firstWPafterTakeOff.Lat, firstWPafterTakeOff.Lng,
                (int)firstWPafterTakeOff.Alt, DockMap.GdPlannerTools.WAYPOINT);


            _dockMap.AddWPToMap(home.Lat, home.Lng, 0, DockMap.GdPlannerTools.LAND);

            #endregion

            #region Landing Path
            // this is the direct landing
            double direct_landing_heading = -180 + takeoffLandBearing_deg;

            //approach point 210m out on the reciprocal bearing
            PointLatLngAlt landingApproachMarker = home.newpos(direct_landing_heading, 210, 35);

            Int32 seq = _mission.InsertWaypointBefore(landingApproachMarker);

            // Final approach
            direct_landing_heading -= 0 * cw_slice;
            landingApproachMarker = landingApproachMarker.newpos(direct_landing_heading, 50, 1.0f);

            seq = _mission.InsertWaypointBefore(landingApproachMarker);
            #endregion

            #region  Orbital tower path

            // orbit in altdiv slices, climbing on each slice
            // the first slice turns half as far as the others
            dist = (radiusLoiter * Math.PI) / altdiv;
            // Each slice changes the alt argument by the same amount; with a 100 m loiter this is
            // 117.8 m × 0.071 ≈ 8.3.
            alt = dist * vertical_climbrate_m_per_m;
            for (int j = 0; j < altdiv; j++)
            {
                // The first slice turns 90/altdiv degrees and the rest turn 180/altdiv, so with
                // altdiv 4 the orbit turns 22.5 + 3 × 45 = 157.5° in total.
                if (j == 0)
                {
                    direct_landing_heading -= (90.0 / altdiv) * cw_slice;
                }
                else
                {
                    direct_landing_heading -= (180.0 / altdiv) * cw_slice;
                }

                // Each point is derived from the previous marker, so the slices form a connected
                // arc that starts from the final-approach point.
                landingApproachMarker = landingApproachMarker.newpos(direct_landing_heading, dist, alt);
                seq = _mission.InsertWaypointBefore(landingApproachMarker);
            }

            #endregion

        }

        // end loiter template

    }
}
