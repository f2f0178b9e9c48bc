using System;
using Utilities;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// Where the aircraft is, for the flight data screen: the vehicle position with its accuracy and a label, and
    /// the autopilot’s GNSS fix beside it with distance and bearing from the aircraft. The vehicle position counts
    /// as lost when it has not been updated for a while, and as invalid when a fresh estimator status has no
    /// horizontal position.
    /// </summary>
    public class UavPositionStatus
    {
        /// <summary>
        /// A vehicle position older than this is reported as lost.
        /// </summary>
        private const double PositionTimeoutS = 3.0;

        /// <summary>
        /// An estimator status older than this is not used.
        /// </summary>
        private const double EstimatorTimeoutS = 5.0;

        /// <summary>
        /// A GNSS report older than this means there is no GNSS.
        /// </summary>
        private const double ReceiverTimeoutS = 3.0;

        /// <summary>
        /// The GNSS marker is shown once it is farther than this from the aircraft.
        /// </summary>
        private const double MinDifferenceM = 10.0;
        /// <summary>
        /// A shown GNSS marker stays until it comes closer than this fraction of <see cref="MinDifferenceM"/>.
        /// </summary>
        private const double HideBelowFraction = 0.8;

        /// <summary>
        /// What the aircraft position is:
        /// – NoPosition: no position at all yet;
        /// – Valid: the position is current and the estimator does not deny the horizontal position;
        /// – Invalid: the position is current but the estimator has no horizontal position;
        /// – Lost: the position has not been updated for a while.
        /// </summary>
        public enum UavState
        {
            NoPosition,
            Valid,
            Invalid,
            Lost
        }

        /// <summary>The state of the aircraft position, counted by <see cref="Refresh"/>.</summary>
        public UavState Uav { get; private set; }
        /// <summary>Whether the autopilot has a current GNSS fix.</summary>
        public bool HasGnss { get; private set; }
        /// <summary>
        /// Whether the GNSS marker is to be drawn. Counted by <see cref="Refresh"/>.
        /// </summary>
        public bool ShowGnss { get; private set; }
        /// <summary>
        /// In metres from the aircraft to the GNSS fix, valid only with a position and GNSS both.
        /// </summary>
        public double GnssDistance { get; private set; }
        /// <summary>
        /// From the aircraft toward the GNSS fix, valid only with a position and GNSS both.
        /// </summary>
        public double GnssBearing { get; private set; }
        /// <summary>
        /// The aircraft position is valid and within the accuracy reach of the GNSS fix. Counted by
        /// <see cref="Refresh"/>.
        /// </summary>
        public bool UavOnReceiver { get; private set; }

        /// <summary>
        /// The aircraft position, only valid when <see cref="Uav"/> is not NoPosition.
        /// </summary>
        public PointLatLngAlt UavLocation { get; private set; } = new PointLatLngAlt();
        /// <summary>
        /// In metres, the estimator’s horizontal accuracy while its status is fresh; NaN otherwise.
        /// </summary>
        public double UavAccuracy { get; private set; } = double.NaN;
        /// <summary>
        /// A text beside the aircraft marker, saying how long the position has been lost; empty otherwise.
        /// </summary>
        public string UavLabel { get; private set; } = "";

        /// <summary>
        /// The GNSS fix of the autopilot, available with HasGnss only.
        /// </summary>
        public PointLatLngAlt GnssLocation { get; private set; } = new PointLatLngAlt();
        /// <summary>
        /// In metres, NaN when no GNSS accuracy is reported.
        /// </summary>
        public double GnssAccuracy { get; private set; } = double.NaN;

        private readonly MAVConnection connection;
        private MAVCurrentState trackedState;

        public UavPositionStatus(MAVConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Works out what to show for the current state of the connection.
        /// </summary>
        public void Refresh()
        {
            MAVCurrentState cs = connection.CurrentState;
            // A new state object resets the marker, so the hysteresis does not carry over from the
            // previous state.
            if (!ReferenceEquals(cs, trackedState))
            {
                ShowGnss = false;
                trackedState = cs;
            }
            refreshUav(cs);
            refreshGnss(cs);
        }

        private void refreshUav(MAVCurrentState cs)
        {
            // Reset on every refresh, so a stale accuracy or label does not survive.
            UavAccuracy = double.NaN;
            UavLabel = "";
            if (!cs.HasVehiclePosition)
            {
                Uav = UavState.NoPosition;
                return;
            }
            UavLocation = cs.VehiclePositionAlt;
            double positionAge = (DateTime.Now - cs.LastVehiclePositionUpdate).TotalSeconds;
            bool reportFresh = (DateTime.Now - cs.LastEstimatorStatusUpdate).TotalSeconds < EstimatorTimeoutS;
            if (reportFresh)
                UavAccuracy = cs.EstimatorStatus.PosHorizAccuracy;
            // Lost is checked before Invalid, so a stale position is reported as Lost whatever the
            // estimator says.
            if (positionAge >= PositionTimeoutS)
            {
                Uav = UavState.Lost;
                UavLabel = string.Format("no position {0:F0} s", positionAge);
                return;
            }
            // A stale estimator status does not make the position Invalid; it counts as Valid.
            if (reportFresh && !horizontalPositionValid(cs.EstimatorStatus))
            {
                Uav = UavState.Invalid;
                return;
            }
            Uav = UavState.Valid;
        }

        private static bool horizontalPositionValid(MavLinkNet.UasEstimatorStatus status)
        {
            return (status.Flags & MavLinkNet.EstimatorStatusFlags.EstimatorPosHorizAbs) != 0;
        }

        private void refreshGnss(MAVCurrentState cs)
        {
            MavLinkNet.UasGpsRawInt gps = cs.GpsRawInt;
            bool receiverFresh = (DateTime.Now - cs.LastGpsRawIntUpdate).TotalSeconds < ReceiverTimeoutS;
            // A fix type of 2 or more (a 2D fix or better) counts as GNSS.
            HasGnss = receiverFresh && ((int)gps.FixType >= 2);
            UavOnReceiver = false;
            if (!HasGnss)
            {
                ShowGnss = false;
                return;
            }
            // Latitude and longitude come in 1e-7 degrees and altitude in millimetres; for example
            // 473977420 gives 47.3977420.
            GnssLocation = new PointLatLngAlt(gps.Lat / 1e7, gps.Lon / 1e7, gps.Alt / 1000.0);
            // 0 and uint.MaxValue both mean unknown and give NaN; other values are converted from
            // millimetres to metres.
            GnssAccuracy = gps.HAcc > 0 && gps.HAcc != uint.MaxValue ? gps.HAcc / 1000.0 : double.NaN;
            // Without an aircraft position the marker is always shown, and the distance and
            // bearing keep their old values.
            if (Uav == UavState.NoPosition)
            {
                ShowGnss = true;
                return;
            }
            GnssDistance = UavLocation.GetDistance(GnssLocation);
            GnssBearing = UavLocation.GetBearing(GnssLocation);
            // Example: an accuracy of 25 m gives a reach of 25 m, while NaN or 4 m gives 10 m.
            double reach = Math.Max(MinDifferenceM, orZero(GnssAccuracy));
            // A NaN UavAccuracy compares false, so an unknown accuracy does not rule the aircraft
            // out.
            UavOnReceiver = Uav == UavState.Valid
                && GnssDistance <= reach
                && !(UavAccuracy > reach);
            if (ShowGnss)
            {   // hysteresis: a shown marker goes away only below a fraction of the showing distance
                // Once shown, the marker stays until the distance drops under 8 m; once hidden, it
                // returns only above 10 m. Between 8 and 10 m it keeps its state.
                ShowGnss = GnssDistance >= MinDifferenceM * HideBelowFraction;
            }
            else
            {
                ShowGnss = GnssDistance > MinDifferenceM;
            }
        }

        private static double orZero(double value)
        {
            return double.IsNaN(value) ? 0 : value;
        }
    }
}
