using System;
using System.Collections.Generic;
using System.Linq;

namespace torsaFen.IxvaRex
{
    /// <summary>
    /// How high the UAV stands above the ground after it has been lifted onto
    /// something while on the ground and disarmed.
    ///
    /// While it stands still, the barometer is sampled. When its attitude
    /// changes markedly, it is being handled: the barometer's average over
    /// the seconds before is kept. Once it stands still again, the readings
    /// after it was put down are compared with that average; the difference,
    /// less any change of the terrain below, is the step it was lifted by.
    /// </summary>
    public class RaisedLevel
    {
        /// <summary>Attitude change, in degrees, that still counts as standing still.</summary>
        private const double SteadyTiltDeg = 1.5;
        /// <summary>Attitude change, in degrees, from the resting attitude that means it is being handled.</summary>
        private const double HandledTiltDeg = 4.0;
        /// <summary>Seconds of barometer samples averaged before it was handled.</summary>
        private const double BeforeWindowS = 20.0;
        /// <summary>Seconds just before the handling that are left out of that average.</summary>
        private const double BeforeGapS = 2.0;
        /// <summary>Seconds after it was put down that make up the first reading.</summary>
        private const double AfterWindowS = 10.0;
        /// <summary>How far the two readings after it was put down may differ.</summary>
        private const double AfterAgreeM = 0.5;
        /// <summary>
        /// The fewest barometer samples a window needs before its average is used.
        /// </summary>
        private const int MinSamples = 10;
        /// <summary>
        /// The length of one degree of latitude, used for the flat distance estimate.
        /// </summary>
        private const double MetresPerDegree = 111320.0;

        /// <summary>The UAV's attitude, in degrees.</summary>
        private struct Attitude
        {
            public double Roll;
            public double Pitch;
            public double Yaw;
        }

        private enum State
        {
            /// <summary>Standing still; the current level is @LevelM.</summary>
            Resting,
            /// <summary>Being handled, since @handledSince.</summary>
            Handled,
            /// <summary>Put down and still again.</summary>
            Measuring
        }

        public readonly Limits Limit = new Limits();
        public class Limits
        {
            /// <summary>The smallest step that counts.</summary>
            public double SmallestStepM = 0.7;
            /// <summary>A larger level is not taken as one.</summary>
            public double LargestRaisedM = 3.0;
            /// <summary>Moved further than this while handled, the level is dropped.</summary>
            public double LargestMoveM = 30.0;
            /// <summary>How long it may be handled between the two readings.</summary>
            public double LongestHandlingS = 180.0;
            /// <summary>How long it must stand still before it counts as at rest.</summary>
            public double RestS = 3.0;
        }

        /// <summary>Recent barometer samples.</summary>
        private readonly List<BaroSample> barometer = new List<BaroSample>();
        private struct BaroSample
        {
            public DateTime Time;
            public double M;
        }
        /// <summary>How long barometer samples are kept, in seconds.</summary>
        private const double BufferS = 60.0;

        private State state;
        /// <summary>
        /// NaN never equals any reading, so the first reading after a reset is always stored.
        /// </summary>
        private double lastBarometerM = double.NaN;
        /// <summary>
        /// MinValue means no steady attitude has been taken yet.
        /// </summary>
        private DateTime steadySince = DateTime.MinValue;
        private Attitude steadyAttitude;
        private Attitude restAttitude;
        /// <summary>
        /// Until a rest attitude has been captured, no tilt can count as handling.
        /// </summary>
        private bool restAttitudeKnown;
        private bool wasOnGround;

        private bool beforeKnown;
        private double beforeBarometerM;
        private double beforeTerrainM;
        private double beforeLat;
        private double beforeLng;
        private DateTime handledSince;

        private DateTime putDownAt;
        private double putDownTerrainM;
        private double putDownLat;
        private double putDownLng;

        /// <summary>How far it has been lifted.</summary>
        public double LevelM { get; private set; }

        /// <summary>Forget the measured level.</summary>
        public void Reset()
        {
            // restAttitude is kept, so a resting attitude captured earlier still counts after a
            // reset.
            LevelM = 0;
            state = State.Resting;
            barometer.Clear();
            lastBarometerM = double.NaN;
            steadySince = DateTime.MinValue;
        }

        /// <summary>
        /// A message when the level has changed, otherwise null.
        /// </summary>
        public string Update(DateTime now, bool onGround, bool armed, double lat, double lng, double terrainM, double barometerM, double rollDeg, double pitchDeg, double yawDeg)
        {
            // Off the ground nothing is tracked. The next update on the ground starts over from
            // Reset.
            if (!onGround)
            {
                wasOnGround = false;
                return null;
            }
            if (!wasOnGround)
            {
                // Back on the ground: the level has to be measured again.
                wasOnGround = true;
                Reset();
            }
            // While armed, or without a barometer reading, sampling stops and buffered samples are
            // dropped. Any half-finished handling is abandoned, but LevelM is kept.
            if (armed || double.IsNaN(barometerM))
            {
                state = State.Resting;
                barometer.Clear();
                lastBarometerM = double.NaN;
                steadySince = DateTime.MinValue;
                return null;
            }
            // Only changed readings are stored, so MinSamples counts changes of the reading, not
            // calls. A perfectly flat barometer may never reach it.
            if (barometerM != lastBarometerM)
            {
                barometer.Add(new BaroSample { Time = now, M = barometerM });
                lastBarometerM = barometerM;
                // Keeps 60 s of samples. This covers the 22 s look-back in startHandling and the
                // measuring windows after put-down.
                barometer.RemoveAll(s => (now - s.Time).TotalSeconds > BufferS);
            }

            var attitude = new Attitude { Roll = rollDeg, Pitch = pitchDeg, Yaw = yawDeg };
            // The steady clock restarts whenever the attitude drifts more than 1.5° from the
            // attitude where the clock last started.
            if (steadySince == DateTime.MinValue || tiltBetween(steadyAttitude, attitude) > SteadyTiltDeg)
            {
                steadyAttitude = attitude;
                steadySince = now;
            }
            // For example, with RestS of 3 and a last change at 10:00:00, atRest becomes true from
            // 10:00:03.
            var atRest = (now - steadySince).TotalSeconds >= Limit.RestS;

            switch (state)
            {
                case State.Resting:
                    // Handling is judged against the stored rest attitude, not the steady one.
                    // This lets slow drift accumulate up to 4°.
                    if (tiltBetween(restAttitude, attitude) > HandledTiltDeg && restAttitudeKnown)
                    {
                        // The way it is held has changed while it stands on the
                        // ground: somebody has the UAV.
                        startHandling(now, lat, lng, terrainM);
                    }
                    else if (atRest)
                    {
                        restAttitude = steadyAttitude;
                        restAttitudeKnown = true;
                    }
                    return null;

                case State.Handled:
                    // Put-down time is the moment it has been still for RestS, not the moment it
                    // stopped moving.
                    if (atRest)
                    {
                        state = State.Measuring;
                        putDownAt = now;
                        putDownTerrainM = terrainM;
                        putDownLat = lat;
                        putDownLng = lng;
                    }
                    return null;

                case State.Measuring:
                    if (!atRest)
                    {
                        // Handled again before the measurement was done.
                        state = State.Handled;
                        return null;
                    }
                    // The check waits 20 s after put-down. That gives the first 10 s for one
                    // average and the remaining 10 s for the other.
                    if ((now - putDownAt).TotalSeconds < BeforeWindowS) return null;
                    // Any further handling before this point sends the state back to Handled and
                    // keeps the original "before" reading.
                    return putDown(now);

                default:
                    return null;
            }
        }

        private void startHandling(DateTime now, double lat, double lng, double terrainM)
        {
            state = State.Handled;
            handledSince = now;
            beforeTerrainM = terrainM;
            beforeLat = lat;
            beforeLng = lng;
            // What the barometer read over the ground it started from, leaving
            // out the moments just before it was picked up.
            var over = barometer.Where(s => s.Time >= now.AddSeconds(-BeforeWindowS - BeforeGapS) && s.Time <= now.AddSeconds(-BeforeGapS)).ToList();
            // Without enough samples in that window, this handling can change LevelM only through
            // the distance or duration limits.
            beforeKnown = over.Count >= MinSamples;
            if (beforeKnown) beforeBarometerM = over.Average(s => s.M);
        }

        /// <summary>The check, once it is standing still over the new ground. Null if nothing changed.</summary>
        private string putDown(DateTime now)
        {
            var was = LevelM;
            state = State.Resting;
            // The attitude it was put down in becomes the new reference for the next handling.
            restAttitude = steadyAttitude;
            restAttitudeKnown = true;

            var after = barometer.Where(s => s.Time >= putDownAt && s.Time < putDownAt.AddSeconds(AfterWindowS)).ToList();
            var over = barometer.Where(s => s.Time >= putDownAt.AddSeconds(AfterWindowS)).ToList();
            var handlingS = (putDownAt - handledSince).TotalSeconds;
            var movedM = metresBetween(beforeLat, beforeLng, putDownLat, putDownLng);

            // Handling that lasted too long, or that moved the UAV too far, clears the level
            // instead of adjusting it.
            if (handlingS > Limit.LongestHandlingS || movedM > Limit.LargestMoveM)
            {
                LevelM = 0;
            }
            else if (beforeKnown && after.Count >= MinSamples && over.Count >= MinSamples)
            {
                var overBefore = over.Average(s => s.M);
                var overAfter = after.Average(s => s.M);
                if (Math.Abs(overBefore - overAfter) <= AfterAgreeM)
                {
                    // The two readings since it was put down agree: the step is
                    // their mean against the reading before it was handled, less
                    // any change of the terrain below it.
                    var moved = double.IsNaN(beforeTerrainM) || double.IsNaN(putDownTerrainM) ? 0.0 : putDownTerrainM - beforeTerrainM;
                    // Steps add up over several liftings. For example, readings of 101.2 m after
                    // against 100.0 m before, with the terrain 0.1 m higher, add 1.1 m.
                    var step = (overBefore + overAfter) / 2 - beforeBarometerM - moved;
                    if (Math.Abs(step) >= Limit.SmallestStepM) LevelM += step;
                }
            }
            // A level below 0.7 m, including any negative total, is treated as standing on the
            // ground.
            if (LevelM < Limit.SmallestStepM) LevelM = 0;
            if (LevelM > Limit.LargestRaisedM) LevelM = 0;

            // Changes under 5 cm produce no message.
            if (Math.Abs(LevelM - was) < 0.05) return null;
            return LevelM > 0
                ? string.Format("UAV stands {0:0.0} m above the ground (lifted): altitude above ground starts there", LevelM)
                : "UAV stands on the ground again";
        }

        /// <summary>How differently the UAV is held, in the worst of its three angles.</summary>
        private static double tiltBetween(Attitude a, Attitude b)
        {
            // Yaw wraps around. For example, 350° against 10° gives a 20° difference, not 340°.
            var yaw = Math.Abs(a.Yaw - b.Yaw) % 360.0;
            if (yaw > 180.0) yaw = 360.0 - yaw;
            return Math.Max(yaw, Math.Max(Math.Abs(a.Roll - b.Roll), Math.Abs(a.Pitch - b.Pitch)));
        }

        /// <summary>Distance over the ground in metres, on a flat approximation.</summary>
        private static double metresBetween(double lat1, double lng1, double lat2, double lng2)
        {
            var north = (lat1 - lat2) * MetresPerDegree;
            // Longitude degrees shrink with cos(latitude). At 60°, 0.001° of longitude is about 56
            // m.
            var east = (lng1 - lng2) * MetresPerDegree * Math.Cos(lat1 * Math.PI / 180.0);
            return Math.Sqrt(north * north + east * east);
        }
    }
}
