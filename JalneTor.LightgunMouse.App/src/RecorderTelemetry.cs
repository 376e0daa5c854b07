namespace JalneTor.LightgunMouse.App
{
    /// <summary>
    /// What one recorded frame shows of the gun: the aim point, 0..1 across and down the frame,
    /// and whether it fired.
    /// </summary>
    public sealed class RecorderTelemetry
    {
        public bool HasAim { get; set; }
        public double AimX { get; set; }
        public double AimY { get; set; }
        public bool Fire { get; set; }
    }
}
