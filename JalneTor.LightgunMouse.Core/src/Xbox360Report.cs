/*
 * Describes one Xbox 360 controller input state: a button bitmask, four signed thumbstick axes and
 * two byte-sized triggers. The default all-zero state counts as neutral.
 */
namespace JalneTor.LightgunMouse.Core {
    public sealed class Xbox360Report {
        /// <summary>
        /// Each constant is a single bit; combine them with bitwise OR and store the result in
        /// Buttons.
        /// </summary>
        public const ushort ButtonDpadUp = 0x0001;
        public const ushort ButtonDpadDown = 0x0002;
        public const ushort ButtonDpadLeft = 0x0004;
        public const ushort ButtonDpadRight = 0x0008;
        public const ushort ButtonStart = 0x0010;
        public const ushort ButtonBack = 0x0020;
        public const ushort ButtonLeftThumb = 0x0040;
        public const ushort ButtonRightThumb = 0x0080;
        public const ushort ButtonLeftShoulder = 0x0100;
        public const ushort ButtonRightShoulder = 0x0200;
        public const ushort ButtonGuide = 0x0400;
        public const ushort ButtonA = 0x1000;
        public const ushort ButtonB = 0x2000;
        public const ushort ButtonX = 0x4000;
        public const ushort ButtonY = 0x8000;

        public ushort Buttons { get; set; }

        public short LeftThumbX { get; set; }
        public short LeftThumbY { get; set; }
        public short RightThumbX { get; set; }
        public short RightThumbY { get; set; }

        public byte LeftTrigger { get; set; }
        public byte RightTrigger { get; set; }

        /// <summary>
        /// True only when every button, axis and trigger is zero.
        /// </summary>
        public bool IsNeutral {
            get {
                return Buttons == 0
                    && LeftThumbX == 0
                    && LeftThumbY == 0
                    && RightThumbX == 0
                    && RightThumbY == 0
                    && LeftTrigger == 0
                    && RightTrigger == 0;
            }
        }

        /// <summary>
        /// A fresh instance has every member at zero, so IsNeutral is true for it.
        /// </summary>
        public static Xbox360Report Neutral() {
            return new Xbox360Report();
        }
    }
}
