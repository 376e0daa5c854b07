/*
 * Holds the tuning values PhoneAimMapper reads on each Map call and the result object it fills for
 * each packet.
 */
namespace JalneTor.LightgunMouse.Core
{
    public sealed class PhoneAimSettings
    {
        public double SensitivityX { get; set; }
        public double SensitivityY { get; set; }
        public bool InvertX { get; set; }
        public bool InvertY { get; set; }
        public double Smoothing { get; set; }
        public double Deadzone { get; set; }
        public double EdgeSnap { get; set; }
        public double AimOffsetX { get; set; }
        public double AimOffsetY { get; set; }

        /// <summary>
        /// By default sensitivity is 1, there is no inversion, the previous point keeps 20% weight,
        /// the deadzone is 0.006 of a screen and the edge snap is 0.02. PhoneAimMapper clamps each
        /// of these to its own range when it reads it.
        /// </summary>
        public PhoneAimSettings()
        {
            SensitivityX = 1.0;
            SensitivityY = 1.0;
            InvertX = false;
            InvertY = false;
            Smoothing = 0.2;
            Deadzone = 0.006;
            EdgeSnap = 0.02;
            AimOffsetX = 0.0;
            AimOffsetY = 0.0;
        }
    }

    /// <summary>
    /// The Sensor values are the smoothed point and may lie outside 0..1, while the Monitor values
    /// are clamped and edge-snapped. U, V, VirtualU/V and ProjectedU/V repeat those values. The
    /// Raw, Delta and Center fields expose intermediate steps of the same mapping.
    /// </summary>
    public sealed class PhoneAimResult
    {
        public bool HasAim { get; set; }
        public double SensorAimU { get; set; }
        public double SensorAimV { get; set; }
        public double MonitorU { get; set; }
        public double MonitorV { get; set; }
        public bool IsInsideMonitor { get; set; }
        public double U { get; set; }
        public double V { get; set; }
        public double VirtualU { get; set; }
        public double VirtualV { get; set; }
        public double ProjectedU { get; set; }
        public double ProjectedV { get; set; }
        public bool IsOffscreenLeft { get; set; }
        public bool IsOffscreenRight { get; set; }
        public bool IsOffscreenTop { get; set; }
        public bool IsOffscreenBottom { get; set; }
        public bool IsOffscreen { get; set; }
        public bool AtScreenEdge { get; set; }
        public double RawU { get; set; }
        public double RawV { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double CenterAlpha { get; set; }
        public double CenterBeta { get; set; }
        public PhoneOrientation Orientation { get; set; }
    }
}
