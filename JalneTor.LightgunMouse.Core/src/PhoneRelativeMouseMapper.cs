/*
 * Converts successive phone orientation readings into integer mouse steps.
 * PhoneRelativeMouseSettings holds tunable values that Map reads on every call, and
 * PhoneRelativeMouseResult reports each outcome. PhoneRelativeMouseMapper keeps the previous alpha
 * and beta plus a smoothed motion estimate between calls. Each packet's change from the previous
 * packet is sign-adjusted, checked against a deadzone, scaled, smoothed, clamped and rounded.
 */
using System;

namespace JalneTor.LightgunMouse.Core {
    public sealed class PhoneRelativeMouseSettings {
        public double SensitivityX { get; set; }
        public double SensitivityY { get; set; }
        public bool InvertX { get; set; }
        public bool InvertY { get; set; }
        public double DeadzoneDegrees { get; set; }
        public double Smoothing { get; set; }
        public double MaxPixelsPerTick { get; set; }

        public PhoneRelativeMouseSettings() {
            SensitivityX = 18.0;
            SensitivityY = 18.0;
            InvertX = false;
            InvertY = false;
            // The deadzone applies to the combined yaw and pitch change per packet, in degrees.
            // Smoothing is the weight kept from the previous smoothed value.
            DeadzoneDegrees = 0.02;
            Smoothing = 0.15;
            MaxPixelsPerTick = 80.0;
        }
    }

    public sealed class PhoneRelativeMouseResult {
        public bool HasOrientation { get; set; }
        public bool HasPreviousSample { get; set; }
        public bool HasMovement { get; set; }
        public int Dx { get; set; }
        public int Dy { get; set; }
        /// <summary>
        /// These are scaled values taken before smoothing, clamping and rounding.
        /// </summary>
        public double RawDx { get; set; }
        public double RawDy { get; set; }
        public double DeltaAlpha { get; set; }
        public double DeltaBeta { get; set; }
        public PhoneOrientation Orientation { get; set; }
    }

    /// <summary>
    /// Maps phone orientation changes into relative mouse motion.
    ///
    /// This is not absolute gyro aiming. The first packet after a reset only
    /// stores a reference sample. Later packets produce deltas from the previous
    /// sample, scaled by sensitivity and clamped per receiver tick.
    /// </summary>
    public sealed class PhoneRelativeMouseMapper {
        /// <summary>
        /// The reference sample; when it is null, the next packet only sets the reference.
        /// </summary>
        private double? _lastAlpha;
        private double? _lastBeta;
        /// <summary>
        /// The smoothed per-packet motion; when it is null, the next smoothed value equals the raw
        /// one.
        /// </summary>
        private double? _smoothedDx;
        private double? _smoothedDy;

        public PhoneRelativeMouseSettings Settings { get; private set; }

        public bool HasPreviousSample {
            get {
                return _lastAlpha.HasValue && _lastBeta.HasValue;
            }
        }

        public PhoneRelativeMouseMapper() {
            Settings = new PhoneRelativeMouseSettings();
        }

        /// <summary>
        /// After Reset, the next Map call only stores a new reference, so no delta is taken against
        /// a sample from before the reset.
        /// </summary>
        public void Reset() {
            _lastAlpha = null;
            _lastBeta = null;
            ResetMotionFilter();
        }

        public void ResetMotionFilter() {
            _smoothedDx = null;
            _smoothedDy = null;
        }

        public PhoneRelativeMouseResult Map(PhoneGyroPacket packet) {
            if (packet == null || packet.Orientation == null || !packet.Orientation.HasAimValues) {
                return new PhoneRelativeMouseResult { HasOrientation = false };
            }

            double alpha = packet.Orientation.Alpha.Value;
            double beta = packet.Orientation.Beta.Value;

            if (!HasPreviousSample) {
                _lastAlpha = alpha;
                _lastBeta = beta;
                ResetMotionFilter();
                return new PhoneRelativeMouseResult {
                    HasOrientation = true,
                    HasPreviousSample = false,
                    HasMovement = false,
                    Orientation = packet.Orientation
                };
            }

            // Alpha goes through PhoneAimMapper.AngleDeltaDegrees, while beta is a plain
            // difference.
            double deltaAlpha = PhoneAimMapper.AngleDeltaDegrees(alpha, _lastAlpha.Value);
            double deltaBeta = beta - _lastBeta.Value;

            // The reference moves on every packet, including packets later dropped by the
            // deadzone. Slow turns whose per-packet change stays under the deadzone therefore
            // never add up to movement.
            _lastAlpha = alpha;
            _lastBeta = beta;

            // Without inversion the sign is negative. For example, beta rising from 5 to 6 gives
            // rawPitch -1, which with SensitivityY 18 becomes a first smoothed Dy of -18.
            double signX = Settings.InvertX ? 1.0 : -1.0;
            double signY = Settings.InvertY ? 1.0 : -1.0;

            double rawYaw = signX * deltaAlpha;
            double rawPitch = signY * deltaBeta;

            double rawMagnitude = Math.Sqrt(rawYaw * rawYaw + rawPitch * rawPitch);
            double deadzone = Math.Max(0.0, Settings.DeadzoneDegrees);
            // Falling inside the deadzone also clears the smoothing history, so the next movement
            // starts from its raw value.
            if (rawMagnitude < deadzone) {
                ResetMotionFilter();
                return new PhoneRelativeMouseResult {
                    HasOrientation = true,
                    HasPreviousSample = true,
                    HasMovement = false,
                    DeltaAlpha = deltaAlpha,
                    DeltaBeta = deltaBeta,
                    Orientation = packet.Orientation
                };
            }

            // Sensitivity is floored at 0.1, so a zero or negative setting cannot cancel or
            // reverse the motion.
            double rawScaledDx = rawYaw * Math.Max(0.1, Settings.SensitivityX);
            double rawScaledDy = rawPitch * Math.Max(0.1, Settings.SensitivityY);

            Tuple<double, double> smoothed = Smooth(rawScaledDx, rawScaledDy);
            // The per-tick limit is never below 1 pixel.
            double maxMove = Math.Max(1.0, Settings.MaxPixelsPerTick);

            double clampedDx = Clamp(smoothed.Item1, -maxMove, maxMove);
            double clampedDy = Clamp(smoothed.Item2, -maxMove, maxMove);

            // Math.Round rounds halves to even, so 0.5 becomes 0 and 2.5 becomes 2. A step that
            // rounds to zero on both axes reports HasMovement false.
            int dx = (int)Math.Round(clampedDx);
            int dy = (int)Math.Round(clampedDy);

            return new PhoneRelativeMouseResult {
                HasOrientation = true,
                HasPreviousSample = true,
                HasMovement = dx != 0 || dy != 0,
                Dx = dx,
                Dy = dy,
                RawDx = rawScaledDx,
                RawDy = rawScaledDy,
                DeltaAlpha = deltaAlpha,
                DeltaBeta = deltaBeta,
                Orientation = packet.Orientation
            };
        }

        /// <summary>
        /// Exponential smoothing: with Smoothing 0.15, a previous value of 10 and a new value of 20
        /// give 10*0.15 + 20*0.85 = 18.5. The weight is capped at 0.95, so new input always
        /// contributes.
        /// </summary>
        private Tuple<double, double> Smooth(double dx, double dy) {
            double alpha = Clamp(Settings.Smoothing, 0.0, 0.95);

            if (!_smoothedDx.HasValue || !_smoothedDy.HasValue) {
                _smoothedDx = dx;
                _smoothedDy = dy;
            } else {
                _smoothedDx = _smoothedDx.Value * alpha + dx * (1.0 - alpha);
                _smoothedDy = _smoothedDy.Value * alpha + dy * (1.0 - alpha);
            }

            return Tuple.Create(_smoothedDx.Value, _smoothedDy.Value);
        }

        private static double Clamp(double value, double min, double max) {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
