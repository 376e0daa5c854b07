/*
 * Maps phone orientation angles to a normalized screen aim point, keeping a calibration center and
 * filter state between calls. If no center is set, Map takes it from the first usable packet. It
 * turns the yaw and pitch offsets from that center into a 0..1 position, scaled by the
 * degrees-per-screen constants, sensitivity and offset. The point then passes through a deadzone
 * and an exponential smoother; the smoothed point may leave 0..1 and drives the offscreen flags.
 * ProjectToScreen clamps and edge-snaps it for monitor coordinates, and setting or resetting the
 * center clears the filter so old points never blend with the new center.
 */
using System;

namespace JalneTor.LightgunMouse.Core
{
    public sealed class PhoneAimMapper
    {
        /// <summary>
        /// Calibration angles; null until SetCenter runs or the first Map call with aim values.
        /// </summary>
        private double? _centerAlpha;
        private double? _centerBeta;
        /// <summary>
        /// Filter state carried between Map calls; ResetMotionFilter clears all of it together.
        /// </summary>
        private double? _smoothedU;
        private double? _smoothedV;
        private double? _outputU;
        private double? _outputV;
        /// <summary>
        /// The last point that moved beyond the deadzone. Small changes are measured against it
        /// rather than against the previous packet, so slow drift builds up until it crosses the
        /// threshold.
        /// </summary>
        private double? _acceptedTargetU;
        private double? _acceptedTargetV;

        public PhoneAimSettings Settings { get; private set; }
        public bool HasCenter { get { return _centerAlpha.HasValue && _centerBeta.HasValue; } }
        public double? CenterAlpha { get { return _centerAlpha; } }
        public double? CenterBeta { get { return _centerBeta; } }

        public PhoneAimMapper()
        {
            Settings = new PhoneAimSettings();
        }

        public void ResetCenter()
        {
            _centerAlpha = null;
            _centerBeta = null;
            ResetMotionFilter();
        }

        /// <summary>
        /// When either angle is missing, this returns false and leaves the existing center and
        /// filter untouched.
        /// </summary>
        public bool SetCenter(PhoneOrientation orientation)
        {
            if (orientation == null || orientation.Alpha == null || orientation.Beta == null)
            {
                return false;
            }

            _centerAlpha = orientation.Alpha.Value;
            _centerBeta = orientation.Beta.Value;
            ResetMotionFilter();
            return true;
        }

        public void ResetMotionFilter()
        {
            _smoothedU = null;
            _smoothedV = null;
            _outputU = null;
            _outputV = null;
            _acceptedTargetU = null;
            _acceptedTargetV = null;
        }

        public PhoneAimResult Map(PhoneGyroPacket packet)
        {
            // Returns HasAim false without changing the center or the filter state.
            if (packet == null || packet.Orientation == null || !packet.Orientation.HasAimValues)
            {
                return new PhoneAimResult { HasAim = false };
            }

            // The first usable packet becomes the center, so its aim lands at 0.5, 0.5 plus any
            // offset.
            if (!HasCenter)
            {
                SetCenter(packet.Orientation);
            }

            double alpha = packet.Orientation.Alpha.Value;
            double beta = packet.Orientation.Beta.Value;
            double centerAlpha = _centerAlpha.GetValueOrDefault();
            double centerBeta = _centerBeta.GetValueOrDefault();
            // Yaw uses the shortest signed difference around 360 degrees; pitch uses a plain
            // difference.
            double dx = AngleDeltaDegrees(alpha, centerAlpha);
            double dy = beta - centerBeta;

            // Sensitivities below 0.05, including zero or negative values, are raised to 0.05.
            double sensitivityX = Math.Max(0.05, Settings.SensitivityX);
            double sensitivityY = Math.Max(0.05, Settings.SensitivityY);
            // With InvertX false the factor is -1. At sensitivity 1, a dx of 10 degrees gives rawU
            // = 0.5 - 10/50 = 0.3, and a dy of 7 gives rawV = 0.5 - 7/35 = 0.3.
            double invertX = Settings.InvertX ? 1.0 : -1.0;
            double invertY = Settings.InvertY ? 1.0 : -1.0;

            double rawU = 0.5 + invertX * (dx / LightgunConstants.PhoneDegreesPerScreenX) * sensitivityX;
            double rawV = 0.5 + invertY * (dy / LightgunConstants.PhoneDegreesPerScreenY) * sensitivityY;

            double aimU = rawU + Settings.AimOffsetX;
            double aimV = rawV + Settings.AimOffsetY;

            Tuple<double, double> smoothed = SmoothPoint(aimU, aimV);
            double sensorAimU = smoothed.Item1;
            double sensorAimV = smoothed.Item2;
            double monitorU = ProjectToScreen(sensorAimU);
            double monitorV = ProjectToScreen(sensorAimV);

            bool offscreenLeft = sensorAimU < 0.0;
            bool offscreenRight = sensorAimU > 1.0;
            bool offscreenTop = sensorAimV < 0.0;
            bool offscreenBottom = sensorAimV > 1.0;

            return new PhoneAimResult
            {
                HasAim = true,
                SensorAimU = sensorAimU,
                SensorAimV = sensorAimV,
                MonitorU = monitorU,
                MonitorV = monitorV,
                IsInsideMonitor = !offscreenLeft && !offscreenRight && !offscreenTop && !offscreenBottom,

                // Backwards-compatible aliases.
                U = monitorU,
                V = monitorV,
                VirtualU = sensorAimU,
                VirtualV = sensorAimV,
                ProjectedU = monitorU,
                ProjectedV = monitorV,
                IsOffscreenLeft = offscreenLeft,
                IsOffscreenRight = offscreenRight,
                IsOffscreenTop = offscreenTop,
                IsOffscreenBottom = offscreenBottom,
                IsOffscreen = offscreenLeft || offscreenRight || offscreenTop || offscreenBottom,
                AtScreenEdge = IsAtScreenEdge(sensorAimU, sensorAimV),
                RawU = rawU,
                RawV = rawV,
                DeltaX = dx,
                DeltaY = dy,
                CenterAlpha = centerAlpha,
                CenterBeta = centerBeta,
                Orientation = packet.Orientation
            };
        }

        /// <summary>
        /// Normalizes the difference to (-180, 180]. For value 350 and center 10, the delta of 340
        /// becomes -20; for value 10 and center 350, -340 becomes 20.
        /// </summary>
        public static double AngleDeltaDegrees(double value, double center)
        {
            double delta = value - center;
            while (delta <= -180.0) delta += 360.0;
            while (delta > 180.0) delta -= 360.0;
            return delta;
        }

        private Tuple<double, double> SmoothPoint(double u, double v)
        {
            // Smoothing is limited to 0..0.95, so new input always keeps at least 5% weight; the
            // deadzone is limited to 0..2.5 in screen units.
            double smoothing = Math.Max(0.0, Math.Min(0.95, Settings.Smoothing));
            double deadzone = Math.Max(0.0, Math.Min(2.5, Settings.Deadzone));

            // Deadzone filters tiny sensor/hand noise. If the input barely changes,
            // keep the last accepted target instead of moving every packet.
            if (!_acceptedTargetU.HasValue || !_acceptedTargetV.HasValue)
            {
                _acceptedTargetU = u;
                _acceptedTargetV = v;
            }
            else
            {
                double deltaUFromAccepted = u - _acceptedTargetU.Value;
                double deltaVFromAccepted = v - _acceptedTargetV.Value;
                double deviation = Math.Sqrt(deltaUFromAccepted * deltaUFromAccepted + deltaVFromAccepted * deltaVFromAccepted);
                // The distance is Euclidean in U,V. With the default 0.006, a move from (0.5, 0.5)
                // to (0.503, 0.504) has a deviation of 0.005 and is ignored.
                if (deadzone <= 0.0 || deviation >= deadzone)
                {
                    _acceptedTargetU = u;
                    _acceptedTargetV = v;
                }
            }

            // The first point seeds the filter directly, so the aim does not ease in from zero.
            if (!_smoothedU.HasValue || !_smoothedV.HasValue)
            {
                _smoothedU = _acceptedTargetU.Value;
                _smoothedV = _acceptedTargetV.Value;
            }
            else
            {
                // Exponential filter. Higher Smoothing keeps more of the previous
                // point and weakens twitching. The filtered point can move outside
                // 0..1 so the phone can still "look off screen" to release clutch.
                _smoothedU = (_smoothedU.Value * smoothing) + (_acceptedTargetU.Value * (1.0 - smoothing));
                // With Smoothing 0.2, a previous value of 0.5 and a target of 0.3, the result is
                // 0.5×0.2 + 0.3×0.8 = 0.34.
                _smoothedV = (_smoothedV.Value * smoothing) + (_acceptedTargetV.Value * (1.0 - smoothing));
            }

            _outputU = _smoothedU.Value;
            _outputV = _smoothedV.Value;
            return Tuple.Create(_outputU.Value, _outputV.Value);
        }

        /// <summary>
        /// Clamps to 0..1, then snaps values within EdgeSnap (capped at 0.2) of either edge to
        /// exactly 0 or 1. With the default 0.02, 0.015 becomes 0 and 0.985 becomes 1.
        /// </summary>
        private double ProjectToScreen(double value)
        {
            double edgeSnap = Math.Max(0.0, Math.Min(0.2, Settings.EdgeSnap));
            double clamped = Math.Max(0.0, Math.Min(1.0, value));
            if (edgeSnap > 0.0)
            {
                if (clamped <= edgeSnap)
                {
                    return 0.0;
                }
                if (clamped >= 1.0 - edgeSnap)
                {
                    return 1.0;
                }
            }
            return clamped;
        }

        /// <summary>
        /// Tests the unclamped smoothed point, so it is true both offscreen and inside the snap
        /// band next to an edge.
        /// </summary>
        private bool IsAtScreenEdge(double u, double v)
        {
            double edgeSnap = Math.Max(0.0, Math.Min(0.2, Settings.EdgeSnap));
            if (edgeSnap <= 0.0)
            {
                return u <= 0.0 || u >= 1.0 || v <= 0.0 || v >= 1.0;
            }
            return u <= edgeSnap || u >= 1.0 - edgeSnap || v <= edgeSnap || v >= 1.0 - edgeSnap;
        }
    }
}
