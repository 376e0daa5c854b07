/*
 * Turns a received controller packet into a normalized ControllerState, and then into an Xbox 360
 * style report. FromPacket copies the buttons and axes so the packet's own objects are never
 * edited. It clamps sticks to -1..1 and triggers to 0..1, zeroes values inside the configured
 * deadzones, and can let the d-pad drive a centered left stick. ToXbox360Report packs each pressed
 * button into one 16-bit flag word and scales the axes to signed 16-bit sticks and 8-bit triggers.
 * The packet overload of ToXbox360Report runs both steps with default mapping settings.
 */
using System;

namespace JalneTor.LightgunMouse.Core
{
    public static class ControllerMapper
    {
        /// <summary>
        /// Whatever defaults ControllerMappingSettings holds decide the deadzones and the d-pad
        /// assist here.
        /// </summary>
        public static ControllerState FromPacket(ControllerPacket packet)
        {
            return FromPacket(packet, new ControllerMappingSettings());
        }

        public static ControllerState FromPacket(ControllerPacket packet, ControllerMappingSettings settings)
        {
            // A null settings object falls back to the defaults instead of failing.
            settings = settings ?? new ControllerMappingSettings();

            if (packet == null)
            {
                // The neutral state stamps LocalReceivedUtc with the current time, since there is
                // no packet time to use.
                return ControllerState.Neutral();
            }

            ControllerButtons buttons = CloneButtons(packet.Buttons);
            ControllerAxes axes = CloneAxes(packet.Axes);

            // Each value is clamped before the deadzone test, so 1.4 becomes 1.0 first. With a
            // deadzone of 0.15, a value of 0.1 becomes 0.0. Each axis is tested on its own, so the
            // stick deadzone is square, not radial.
            axes.Lx = ApplyStickDeadzone(Clamp1(axes.Lx), settings.LeftStickDeadzone);
            axes.Ly = ApplyStickDeadzone(Clamp1(axes.Ly), settings.LeftStickDeadzone);
            axes.Rx = ApplyStickDeadzone(Clamp1(axes.Rx), settings.RightStickDeadzone);
            axes.Ry = ApplyStickDeadzone(Clamp1(axes.Ry), settings.RightStickDeadzone);
            axes.Lt = ApplyTriggerDeadzone(Clamp01(axes.Lt), settings.TriggerDeadzone);
            axes.Rt = ApplyTriggerDeadzone(Clamp01(axes.Rt), settings.TriggerDeadzone);

            // This runs after the deadzones, so small stick drift that was zeroed above no longer
            // stops the d-pad from taking over the axis.
            if (settings.DpadToLeftStickAssist)
            {
                ApplyDpadToLeftStickAssist(buttons, axes);
            }

            return new ControllerState
            {
                Profile = packet.Profile ?? "",
                Buttons = buttons,
                Axes = axes,
                Motion = packet.Motion,
                Seq = packet.Seq,
                LocalReceivedUtc = packet.LocalReceivedUtc
            };
        }

        public static Xbox360Report ToXbox360Report(ControllerPacket packet)
        {
            return ToXbox360Report(FromPacket(packet));
        }

        /// <summary>
        /// A null state, or null Buttons or Axes inside it, maps to neutral values instead of
        /// throwing.
        /// </summary>
        public static Xbox360Report ToXbox360Report(ControllerState state)
        {
            if (state == null)
            {
                return Xbox360Report.Neutral();
            }

            ControllerButtons buttons = state.Buttons ?? new ControllerButtons();
            ControllerAxes axes = state.Axes ?? new ControllerAxes();

            // Each pressed button ORs its constant into this word; the actual bit positions come
            // from Xbox360Report.
            ushort flags = 0;
            AddButton(ref flags, buttons.DpadUp, Xbox360Report.ButtonDpadUp);
            AddButton(ref flags, buttons.DpadDown, Xbox360Report.ButtonDpadDown);
            AddButton(ref flags, buttons.DpadLeft, Xbox360Report.ButtonDpadLeft);
            AddButton(ref flags, buttons.DpadRight, Xbox360Report.ButtonDpadRight);
            AddButton(ref flags, buttons.Start, Xbox360Report.ButtonStart);
            AddButton(ref flags, buttons.Back, Xbox360Report.ButtonBack);
            AddButton(ref flags, buttons.LsClick, Xbox360Report.ButtonLeftThumb);
            AddButton(ref flags, buttons.RsClick, Xbox360Report.ButtonRightThumb);
            AddButton(ref flags, buttons.Lb, Xbox360Report.ButtonLeftShoulder);
            AddButton(ref flags, buttons.Rb, Xbox360Report.ButtonRightShoulder);
            AddButton(ref flags, buttons.Guide, Xbox360Report.ButtonGuide);
            AddButton(ref flags, buttons.A, Xbox360Report.ButtonA);
            AddButton(ref flags, buttons.B, Xbox360Report.ButtonB);
            AddButton(ref flags, buttons.X, Xbox360Report.ButtonX);
            AddButton(ref flags, buttons.Y, Xbox360Report.ButtonY);

            return new Xbox360Report
            {
                Buttons = flags,
                LeftThumbX = ScaleStick(axes.Lx),
                LeftThumbY = ScaleStick(axes.Ly),
                RightThumbX = ScaleStick(axes.Rx),
                RightThumbY = ScaleStick(axes.Ry),
                LeftTrigger = ScaleTrigger(axes.Lt),
                RightTrigger = ScaleTrigger(axes.Rt)
            };
        }

        /// <summary>
        /// The two halves use different scales because a short spans -32768..32767. So -1.0 gives
        /// -32768 and 1.0 gives 32767. For 0.5, 0.5 × 32767 = 16383.5, which rounds away from zero
        /// to 16384. For -0.5, -0.5 × 32768 gives -16384.
        /// </summary>
        public static short ScaleStick(double value)
        {
            value = Clamp1(value);
            if (value <= -1.0) return short.MinValue;
            if (value >= 1.0) return short.MaxValue;
            return (short)Math.Round(value < 0 ? value * 32768.0 : value * 32767.0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Clamps to 0..1 and scales to 0..255, rounding midpoints away from zero, so 0.5 gives
        /// 127.5, which becomes 128.
        /// </summary>
        public static byte ScaleTrigger(double value)
        {
            value = Clamp01(value);
            return (byte)Math.Round(value * 255.0, MidpointRounding.AwayFromZero);
        }

        private static void AddButton(ref ushort flags, bool pressed, ushort button)
        {
            if (pressed)
            {
                flags = (ushort)(flags | button);
            }
        }

        /// <summary>
        /// An axis is overridden only when it is exactly zero after the deadzone, so real stick
        /// input always wins. Opposite d-pad directions held together cancel and leave the axis at
        /// zero. Up sets Ly to +1 and down sets it to -1.
        /// </summary>
        private static void ApplyDpadToLeftStickAssist(ControllerButtons buttons, ControllerAxes axes)
        {
            // double.Epsilon is the smallest positive double, so this test amounts to checking for
            // exactly zero.
            if (Math.Abs(axes.Lx) <= double.Epsilon)
            {
                if (buttons.DpadLeft && !buttons.DpadRight) axes.Lx = -1.0;
                else if (buttons.DpadRight && !buttons.DpadLeft) axes.Lx = 1.0;
            }

            if (Math.Abs(axes.Ly) <= double.Epsilon)
            {
                if (buttons.DpadUp && !buttons.DpadDown) axes.Ly = 1.0;
                else if (buttons.DpadDown && !buttons.DpadUp) axes.Ly = -1.0;
            }
        }

        /// <summary>
        /// The deadzone is clamped to 0..1 and compared with the magnitude. Values at or inside it
        /// become 0, and values outside pass through without rescaling. A deadzone of 1 zeroes the
        /// whole axis.
        /// </summary>
        private static double ApplyStickDeadzone(double value, double deadzone)
        {
            deadzone = Clamp01(deadzone);
            return Math.Abs(value) <= deadzone ? 0.0 : value;
        }

        /// <summary>
        /// Triggers only take values from 0 to 1, so a plain comparison is enough.
        /// </summary>
        private static double ApplyTriggerDeadzone(double value, double deadzone)
        {
            deadzone = Clamp01(deadzone);
            return value <= deadzone ? 0.0 : value;
        }

        /// <summary>
        /// Copies field by field so later axis edits never reach the packet; a null source gives
        /// default buttons.
        /// </summary>
        private static ControllerButtons CloneButtons(ControllerButtons source)
        {
            source = source ?? new ControllerButtons();
            return new ControllerButtons
            {
                DpadUp = source.DpadUp,
                DpadDown = source.DpadDown,
                DpadLeft = source.DpadLeft,
                DpadRight = source.DpadRight,
                A = source.A,
                B = source.B,
                X = source.X,
                Y = source.Y,
                Lb = source.Lb,
                Rb = source.Rb,
                Back = source.Back,
                Start = source.Start,
                Guide = source.Guide,
                LsClick = source.LsClick,
                RsClick = source.RsClick
            };
        }

        /// <summary>
        /// Copies the axes the same way; a null source gives default axes.
        /// </summary>
        private static ControllerAxes CloneAxes(ControllerAxes source)
        {
            source = source ?? new ControllerAxes();
            return new ControllerAxes
            {
                Lx = source.Lx,
                Ly = source.Ly,
                Rx = source.Rx,
                Ry = source.Ry,
                Lt = source.Lt,
                Rt = source.Rt
            };
        }

        /// <summary>
        /// Keeps stick values in -1..1 before the deadzones and scaling.
        /// </summary>
        private static double Clamp1(double value)
        {
            if (value > 1.0) return 1.0;
            if (value < -1.0) return -1.0;
            return value;
        }

        /// <summary>
        /// The 0..1 range used for triggers and for deadzone settings.
        /// </summary>
        private static double Clamp01(double value)
        {
            if (value > 1.0) return 1.0;
            if (value < 0.0) return 0.0;
            return value;
        }
    }
}
