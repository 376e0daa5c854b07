/*
 * Carries one normalized controller reading. The constructor fills Profile, buttons and axes with
 * non-null defaults and stamps the current UTC time, and Neutral returns exactly that.
 */
using System;

namespace JalneTor.LightgunMouse.Core
{
    public sealed class ControllerState
    {
        public string Profile { get; set; }
        public ControllerButtons Buttons { get; set; }
        public ControllerAxes Axes { get; set; }
        public ControllerMotion Motion { get; set; }
        public long? Seq { get; set; }
        public DateTime LocalReceivedUtc { get; set; }

        public ControllerState()
        {
            Profile = "";
            Buttons = new ControllerButtons();
            Axes = new ControllerAxes();
            LocalReceivedUtc = DateTime.UtcNow;
        }

        public static ControllerState Neutral()
        {
            return new ControllerState();
        }
    }
}
