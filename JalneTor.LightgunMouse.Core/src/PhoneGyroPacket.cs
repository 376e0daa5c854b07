/*
 * Shapes of a phone-gyro bridge message. The outer BridgeMessage carries the header fields and,
 * for the phoneGyro type, a PhoneGyroPacket holding orientation angles, buttons and timing.
 * Numeric fields the phone may omit are nullable, so "absent" stays distinct from zero.
 */
using System;

namespace JalneTor.LightgunMouse.Core
{
    /// <summary>
    /// Device orientation in degrees; each angle stays null when the phone did not send it.
    /// </summary>
    public sealed class PhoneOrientation
    {
        public double? Alpha { get; set; }
        public double? Beta { get; set; }
        public double? Gamma { get; set; }
        public bool? Absolute { get; set; }

        /// <summary>
        /// True when both aim angles, Alpha and Beta, are present.
        /// </summary>
        public bool HasAimValues
        {
            // Gamma is not required, so a packet with only alpha and beta still counts as aimable.
            get { return Alpha.HasValue && Beta.HasValue; }
        }
    }

    public sealed class PhoneButtons
    {
        public bool Trigger { get; set; }
        public bool Recenter { get; set; }
        public bool Start { get; set; }
        public bool Enter { get; set; }
        public bool Action2 { get; set; }
        /// <summary>
        /// Kept separate from Action2. As the parser tests show, any action2 key present marks it
        /// available even when it is false.
        /// </summary>
        public bool Action2Available { get; set; }
    }

    public sealed class PhoneGyroPacket
    {
        public int SchemaVersion { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string SessionId { get; set; }
        public string PairToken { get; set; }
        public string PhoneId { get; set; }
        /// <summary>
        /// Null when the phone sent no sequence number, rather than 0.
        /// </summary>
        public long? Seq { get; set; }
        public double? SentAt { get; set; }
        public double? ReceivedAt { get; set; }
        public PhoneOrientation Orientation { get; set; }
        public PhoneButtons Buttons { get; set; }
        public DateTime LocalReceivedUtc { get; set; }
    }

    public sealed class BridgeMessage
    {
        public int SchemaVersion { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string SessionId { get; set; }
        public string PairToken { get; set; }
        public string PhoneId { get; set; }
        /// <summary>
        /// Null for any type other than phoneGyro. The message header still parses for those types.
        /// </summary>
        public PhoneGyroPacket Packet { get; set; }

        public bool IsPhoneGyro
        {
            // An ordinal, case-sensitive match, so "PhoneGyro" is not treated as a gyro message.
            get { return Type == "phoneGyro"; }
        }
    }
}
