/*
 * Defines the display names for what a phone button can trigger, and turns any stored or typed
 * value into either one of those names or a key binding written with a Key: prefix. IsGamepad and
 * IsKeyboard then classify a normalized value for the code that routes the press.
 */
using System;
using System.Windows.Controls;

namespace JalneTor.LightgunMouse.App
{
    public static class PhoneButtonBindingCatalog
    {
        public const string None = "None";
        public const string LeftClick = "Left Click";
        public const string RightClick = "Right Click";
        public const string MiddleClick = "Middle Click";
        public const string X1 = "Mouse X1";
        public const string X2 = "Mouse X2";
        public const string Enter = "Enter";
        public const string Escape = "Esc";
        public const string Space = "Space";
        public const string GamepadA = "Gamepad A";
        public const string GamepadB = "Gamepad B";
        public const string GamepadX = "Gamepad X";
        public const string GamepadY = "Gamepad Y";
        public const string GamepadLb = "Gamepad LB";
        public const string GamepadRb = "Gamepad RB";
        public const string GamepadLt = "Gamepad LT";
        public const string GamepadRt = "Gamepad RT";
        public const string GamepadBack = "Gamepad Back";
        public const string GamepadStart = "Gamepad Start";
        public const string GamepadL3 = "Gamepad L3";
        public const string GamepadR3 = "Gamepad R3";
        public const string SpecificKey = "Specific key...";

        /// <summary>
        /// Known names must match exactly and case-sensitively, before trimming, and come back
        /// unchanged. Otherwise the trimmed text gets a canonical Key: prefix. Examples: "key: F5 "
        /// gives "Key:F5", "F5" gives "Key:F5", "key:" gives "Key:", "left click" gives "Key:left
        /// click", and null or whitespace gives the fallback.
        /// </summary>
        public static string Normalize(string value, string fallback)
        {
            string trimmed = (value ?? "").Trim();

            switch (value ?? "")
            {
                case None:
                case LeftClick:
                case RightClick:
                case MiddleClick:
                case X1:
                case X2:
                case Enter:
                case Escape:
                case Space:
                case GamepadA:
                case GamepadB:
                case GamepadX:
                case GamepadY:
                case GamepadLb:
                case GamepadRb:
                case GamepadLt:
                case GamepadRt:
                case GamepadBack:
                case GamepadStart:
                case GamepadL3:
                case GamepadR3:
                    return value;
            }

            if (trimmed.StartsWith("Key:", StringComparison.OrdinalIgnoreCase) && trimmed.Length > 4)
            {
                return "Key:" + trimmed.Substring(4).Trim();
            }
            // A bare prefix is kept as an empty key binding rather than replaced by the fallback,
            // and IsKeyboard still reports it as keyboard.
            if (string.Equals(trimmed, "Key:", StringComparison.OrdinalIgnoreCase))
            {
                return "Key:";
            }
            if (trimmed.Length > 0)
            {
                return "Key:" + trimmed;
            }

            return fallback;
        }

        public static bool IsGamepad(string value)
        {
            // Exact, case-sensitive match against the twelve gamepad names only.
            return value == GamepadA || value == GamepadB || value == GamepadX || value == GamepadY ||
                   value == GamepadLb || value == GamepadRb || value == GamepadLt || value == GamepadRt ||
                   value == GamepadBack || value == GamepadStart || value == GamepadL3 || value == GamepadR3;
        }

        public static bool IsKeyboard(string value)
        {
            // The prefix check ignores case, so "key:F5" counts even though Normalize would
            // rewrite it as "Key:F5".
            return !string.IsNullOrWhiteSpace(value) && value.StartsWith("Key:", StringComparison.OrdinalIgnoreCase);
        }
    }
}
