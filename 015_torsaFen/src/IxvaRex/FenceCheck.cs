/*
 * Decides whether a setpoint target may be flown to by running a fixed chain of checks and
 * returning the first outcome that applies. CheckTarget reads GF_ACTION and the home-relative
 * distance and height limits through TryGetParam. It then tests the segment from the current
 * position to the target against the fences read from the vehicle, the mission's planned fences
 * and the geographical zones near the target, each through ZoneViolated. When GF_ACTION does not
 * stop the vehicle, fence breaches become a note instead of a block, while blocking geographical
 * zones still block. Missing parameters, a missing home or unread vehicle fences only turn the
 * result into Unknown when nothing else is reported.
 */
using System;
using torsaFen.MissionStorage;
using GMap.NET;
using Utilities;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Checks a target point against the vehicle's fence parameters, the fences read from the
    /// vehicle, the planned fences of the mission and the geographical zones near the target.
    /// </summary>
    public static class FenceCheck
    {
        /// <summary>
        /// GF_ACTION value up to which a breach only warns and the vehicle does not stop at the fence
        /// </summary>
        const int GfActionWarning = 1;

        /// <summary>
        /// Checks a target point of a setpoint command. Returns Blocked with the reason when the
        /// trip breaks an enforced limit or a blocking zone; ConfirmationRequired when the target
        /// is in an informational zone; FenceNotEnforced when a fence is broken but GF_ACTION does
        /// not stop the UAV; Unknown when not all limits could be checked; otherwise Allowed.
        /// </summary>
        public static FenceCheckResult CheckTarget(PointLatLng from, PointLatLngAlt targetAmsl, out string reason)
        {
            // reason stays empty for Allowed and Unknown; every other result sets it.
            reason = "";

            if (MainView.MavConnection == null || !MainView.GetInstance().IsConnected)
            {
                return FenceCheckResult.Unknown;
            }
            MAVCurrentState state = MainView.MavConnection.CurrentState;
            // Cleared whenever a limit cannot be evaluated; it only decides the result after every
            // other check found nothing.
            var known = true; // all checks that are possible at all are known

            // Stays true when GF_ACTION cannot be read, so an unknown action is treated like one
            // that stops at the fence.
            var fenceActionBlocks = true;

            if (TryGetParam("GF_ACTION", out double fenceAction))
            {
                // GF_ACTION values of 1 or below count as non-stopping; anything above 1 makes a
                // fence breach block the target.
                fenceActionBlocks = fenceAction > GfActionWarning;
            }
            else
            {
                known = false;
            }

            var fenceNote = ""; // GF_ACTION "just a warning"
            // Only used in notes, and a note only exists when GF_ACTION was read and is 1 or
            // below, so the text is "None" for 0 and "Warning" for any other such value.
            var fenceActionText = fenceAction == 0 ? "None" : "Warning";

            if (fenceActionBlocks)
            {
                // A home at exactly latitude 0 and longitude 0 counts as no home, which leaves the
                // distance and height limits unchecked and the result unknown.
                var hasHome = state.VehicleHomeLatitude != 0 || state.VehicleHomeLongitude != 0;

                if (TryGetParam("GF_MAX_HOR_DIST", out double maxHorizontalDistance) && maxHorizontalDistance > 0)
                {
                    if (!hasHome)
                    {
                        known = false;
                    }
                    else
                    {
                        var home = new PointLatLngAlt(state.VehicleHomeLatitude, state.VehicleHomeLongitude, 0);
                        // Both points get altitude 0, so only the horizontal distance to home is
                        // compared.
                        var distance = home.GetDistance(new PointLatLngAlt(targetAmsl.Lat, targetAmsl.Lng, 0));
                        // Reaching the limit already blocks: with GF_MAX_HOR_DIST 500, a target
                        // 500 m from home is blocked.
                        if (distance >= maxHorizontalDistance)
                        {
                            reason = $"target is {(int)distance} m from home, limit is {(int)maxHorizontalDistance} m (GF_MAX_HOR_DIST)";
                            return FenceCheckResult.Blocked;
                        }
                    }
                }
                else if (!MainView.MavConnection.ParamList.ContainsKey("GF_MAX_HOR_DIST"))
                {
                    known = false;
                }

                if (TryGetParam("GF_MAX_VER_DIST", out double maxVerticalDistance) && maxVerticalDistance > 0)
                {
                    if (!hasHome)
                    {
                        known = false;
                    }
                    else
                    {
                        // Height is the target's AMSL altitude minus the home altitude; with the
                        // target at 620 m and home at 500 m it is 120, which a GF_MAX_VER_DIST of
                        // 120 blocks.
                        var height = targetAmsl.Alt - state.VehicleHomeAltitude;
                        if (height >= maxVerticalDistance)
                        {
                            reason = $"target is {(int)height} m above home, limit is {(int)maxVerticalDistance} m (GF_MAX_VER_DIST)";
                            return FenceCheckResult.Blocked;
                        }
                    }
                }
                else if (!MainView.MavConnection.ParamList.ContainsKey("GF_MAX_VER_DIST"))
                {
                    known = false;
                }
            }

            // The segment starts at the given position but at the vehicle's current AMSL altitude,
            // so the zone checks see the height change on the way to the target.
            var fromAmsl = new PointLatLngAlt(from.Lat, from.Lng, state.VehicleAltitudeASL);

            // Unread vehicle fences make the result unknown, yet whatever the list holds is still
            // checked below.
            if (MainView.Mission.FencesReadFromVehicleAt == DateTime.MinValue)
            {
                known = false;
            }

            // Vehicle fences are checked before planned ones so their message takes precedence; in
            // non-stopping mode the first breach becomes the note and ends the loop.
            foreach (GeoFence fence in MainView.Mission.VehicleFences)
            {
                if (ZoneViolated(fence, fromAmsl, targetAmsl, out string why))
                {
                    if (!fenceActionBlocks)
                    {
                        fenceNote = why + " on the vehicle.\nGF_ACTION is " + fenceActionText + ": the UAV does not stop at the fence";
                        break;
                    }
                    reason = why + " on the vehicle";
                    return FenceCheckResult.Blocked;
                }
            }

            foreach (GeoFence fence in MainView.Mission.GetGeoFences())
            {
                if (ZoneViolated(fence, fromAmsl, targetAmsl, out string why))
                {
                    if (!fenceActionBlocks)
                    {
                        // A note from a vehicle fence is kept; a planned zone only writes the note
                        // when none exists yet.
                        if (fenceNote.Length == 0)
                        {
                            fenceNote = why + " (planned zone).\nGF_ACTION is " + fenceActionText + ": the UAV does not stop at the fence";
                        }
                        break;
                    }
                    reason = why + " (planned zone)";
                    return FenceCheckResult.Blocked;
                }
            }

            GeoZone informationalZone = null;
            // Geographical zones are checked whatever GF_ACTION is; a blocking zone returns at
            // once, while only the first informational zone hit is kept.
            foreach (GeoZone zone in GeoZones.Near(new PointLatLng(targetAmsl.Lat, targetAmsl.Lng)))
            {
                // Null zones and zones without a fence are skipped.
                if (zone?.Fence != null && ZoneViolated(zone.Fence, fromAmsl, targetAmsl, out string why))
                {
                    if (zone.Blocking)
                    {
                        reason = "target is in " + DescribeZone(zone);
                        return FenceCheckResult.Blocked;
                    }
                    if (informationalZone == null)
                    {
                        informationalZone = zone;
                    }
                }
            }

            // An informational zone outranks a fence note: the result asks for confirmation and
            // appends the note, so both reach the user.
            if (informationalZone != null)
            {
                reason = "target is in " + DescribeZone(informationalZone);
                if (fenceNote.Length > 0)
                {
                    reason = reason + ".\nThe " + fenceNote;
                }
                return FenceCheckResult.ConfirmationRequired;
            }

            if (fenceNote.Length > 0)
            {
                reason = fenceNote;
                return FenceCheckResult.FenceNotEnforced;
            }

            // Reached only when no check found anything; a gap in the checks then turns Allowed
            // into Unknown.
            if (!known)
            {
                return FenceCheckResult.Unknown;
            }

            return FenceCheckResult.Allowed;
        }

        /// <summary>
        /// Gives "Name (Effect)", the name alone when Effect is blank, or a generic text when the
        /// name is blank.
        /// </summary>
        private static string DescribeZone(GeoZone zone)
        {
            var name = string.IsNullOrWhiteSpace(zone.Name) ? "a geographical zone" : zone.Name;
            if (!string.IsNullOrWhiteSpace(zone.Effect))
            {
                return name + " (" + zone.Effect + ")";
            }
            return name;
        }

        /// <summary>
        /// True when target (and the way to it) breaks this fence. why is a short reason.
        /// </summary>
        /// <param name="why">
        /// For a zone with an altitude band the band is given at the target point.
        /// </param>
        private static bool ZoneViolated(GeoFence fence, PointLatLngAlt from, PointLatLngAlt target, out string why)
        {
            why = "";
            if (fence.IsExclusionZone)
            {
                // An exclusion zone only counts when AppliesToSegmentAmsl accepts the segment;
                // otherwise it is not a breach at all.
                if (!fence.AppliesToSegmentAmsl(from, target))
                {
                    return false;
                }
                if (fence.CheckGeofenceViolationVector(from, target))
                {
                    why = fence.HasAltitudeBand
                        ? $"target or the way to it crosses a forbidden zone ({BandAtTarget(fence, target)} m AMSL)"
                        : "target or the way to it crosses a forbidden zone";
                    return true;
                }
                return false;
            }
            // Inclusion zone: the vehicle neither leaves it nor goes outside its altitude band
            if (fence.HasAltitudeBand && !fence.AppliesAtAltitudeAmsl(target))
            {
                // An inclusion zone's altitude band is checked at the target only, before its area
                // is checked along the segment.
                why = $"target altitude is outside the allowed band ({BandAtTarget(fence, target)} m AMSL)";
                return true;
            }
            if (fence.CheckGeofenceViolationVector(from, target))
            {
                why = "target or the way to it leaves the allowed area";
                return true;
            }
            return false;
        }

        private static string BandAtTarget(GeoFence fence, PointLatLngAlt target)
        {
            // Band bounds are cut to whole metres, so 120.9 and 300.2 show as 120..300.
            fence.AltitudeBandAmslAt(target.Lat, target.Lng, out double lo, out double hi);
            return $"{(int)lo}..{(int)hi}";
        }

        /// <summary>
        /// Returns false with value 0 when the parameter is absent, null or throws while being
        /// read; the exception is logged and not passed on.
        /// </summary>
        private static bool TryGetParam(string name, out double value)
        {
            value = 0.0;
            try
            {
                if (!MainView.MavConnection.ParamList.ContainsKey(name))
                {
                    return false;
                }
                MAVLinkParam param = MainView.MavConnection.ParamList[name];
                if (param == null)
                {
                    return false;
                }
                value = param.GetValue();
                return true;
            }
            catch (System.Exception ex)
            {
                MainView.log.Warning("FenceCheck: reading " + name + " failed.", ex);
                return false;
            }
        }
    }
}
