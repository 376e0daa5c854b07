/*
 * Turns each controller packet into a set of keyboard keys to hold, and sends only the key-down
 * and key-up events that differ from what is already held. Held keys live in a dictionary from key
 * code to label that changes only after a successful send. A failed press is therefore tried again
 * on the next Apply, and a failed release stays held and is retried. Status, SentCount and
 * LastError report the latest outcome, and ReleaseAll tries to free every held key.
 */
using System;
using System.Collections.Generic;
using JalneTor.LightgunMouse.Core;
using JalneTor.LightgunMouse.WindowsInput;

namespace JalneTor.LightgunMouse.App
{
    internal sealed class ControllerKeyboardOutput
    {
        /// <summary>
        /// Strict thresholds: a stick axis of exactly 0.45 or a trigger of exactly 0.50 presses
        /// nothing.
        /// </summary>
        private const double StickThreshold = 0.45;
        private const double TriggerThreshold = 0.50;

        private readonly WindowsInputController _input;
        /// <summary>
        /// Key code to label for keys whose key-down succeeded and whose key-up has not yet
        /// succeeded.
        /// </summary>
        private readonly Dictionary<int, string> _heldKeys = new Dictionary<int, string>();

        public string Status { get; private set; }
        public int SentCount { get; private set; }
        public int LastError { get; private set; }
        public bool HasHeldKeys { get { return _heldKeys.Count > 0; } }

        public ControllerKeyboardOutput(WindowsInputController input)
        {
            _input = input;
            Status = "Keyboard Test: idle";
        }

        /// <summary>
        /// Release runs before press so a key that leaves the desired set is freed before new keys
        /// go down. The status names the desired keys unless a key up or down fails.
        /// </summary>
        public void Apply(ControllerPacket packet)
        {
            // The status is set before sending, so a send failure below overwrites it with the
            // error text.
            Dictionary<int, string> desired = BuildDesiredKeys(packet);
            Status = "Keyboard Test: " + DescribeKeys(desired);
            ReleaseNoLongerDesired(desired);
            PressNewKeys(desired);
        }

        public void ReleaseAll(string reason)
        {
            if (_heldKeys.Count == 0)
            {
                Status = "Keyboard Test: idle (" + reason + ")";
                return;
            }

            // Copied so entries can be removed while looping; every key is tried even after one
            // fails, and failed ones stay in _heldKeys.
            List<int> keys = new List<int>(_heldKeys.Keys);
            bool failed = false;
            foreach (int key in keys)
            {
                if (_input.KeyUp(key))
                {
                    _heldKeys.Remove(key);
                    SentCount += 1;
                    // Reset on each success, so LastError reflects only the most recent event.
                    LastError = 0;
                }
                else
                {
                    failed = true;
                    LastError = _input.LastError;
                }
            }

            Status = failed ? "Keyboard Test: release failed err=" + LastError + " (" + reason + ")" : "Keyboard Test: released (" + reason + ")";
        }

        private void ReleaseNoLongerDesired(Dictionary<int, string> desired)
        {
            List<int> keys = new List<int>(_heldKeys.Keys);
            foreach (int key in keys)
            {
                if (desired.ContainsKey(key)) continue;

                if (_input.KeyUp(key))
                {
                    _heldKeys.Remove(key);
                    SentCount += 1;
                    LastError = 0;
                }
                else
                {
                    // The key stays recorded as held, so the next Apply or ReleaseAll sends the
                    // key-up again.
                    LastError = _input.LastError;
                    Status = "Keyboard Test: key up failed err=" + LastError;
                }
            }
        }

        private void PressNewKeys(Dictionary<int, string> desired)
        {
            foreach (KeyValuePair<int, string> pair in desired)
            {
                if (_heldKeys.ContainsKey(pair.Key))
                {
                    // Already down: only the label is refreshed and no repeated key-down is sent.
                    _heldKeys[pair.Key] = pair.Value;
                }
                else if (_input.KeyDown(pair.Key))
                {
                    _heldKeys[pair.Key] = pair.Value;
                    SentCount += 1;
                    LastError = 0;
                }
                else
                {
                    // Not recorded, so the next Apply sends the key-down again.
                    LastError = _input.LastError;
                    Status = "Keyboard Test: key down failed err=" + LastError;
                }
            }
        }

        private static Dictionary<int, string> BuildDesiredKeys(ControllerPacket packet)
        {
            Dictionary<int, string> desired = new Dictionary<int, string>();
            // A null packet gives no keys, which makes Apply release everything held.
            if (packet == null)
            {
                return desired;
            }

            ControllerButtons buttons = packet.Buttons ?? new ControllerButtons();
            ControllerAxes axes = packet.Axes ?? new ControllerAxes();

            // Positive Ly counts as up. Example: Lx -0.5 adds Left while -0.4 adds nothing; Ly 0.6
            // with DpadDown set adds both Up and Down.
            AddIf(desired, buttons.DpadUp || axes.Ly > StickThreshold, 38, "Up");
            AddIf(desired, buttons.DpadDown || axes.Ly < -StickThreshold, 40, "Down");
            AddIf(desired, buttons.DpadLeft || axes.Lx < -StickThreshold, 37, "Left");
            AddIf(desired, buttons.DpadRight || axes.Lx > StickThreshold, 39, "Right");

            // A trigger shares a key with a face button, so either one holds it and only one
            // key-down is sent.
            AddIf(desired, buttons.A || axes.Rt > TriggerThreshold, 90, "A/Z");
            AddIf(desired, buttons.B || axes.Lt > TriggerThreshold, 88, "B/X");
            AddIf(desired, buttons.X, 67, "X/C");
            AddIf(desired, buttons.Y, 86, "Y/V");
            AddIf(desired, buttons.Start, 13, "Start/Enter");
            AddIf(desired, buttons.Back, 161, "Back/RShift");
            AddIf(desired, buttons.Lb, 65, "LB/A");
            AddIf(desired, buttons.Rb, 83, "RB/S");
            AddIf(desired, buttons.Guide, 27, "Guide/Esc");

            return desired;
        }

        private static void AddIf(Dictionary<int, string> desired, bool condition, int key, string label)
        {
            if (condition)
            {
                desired[key] = label;
            }
        }

        /// <summary>
        /// Labels are sorted so the status text does not depend on dictionary order.
        /// </summary>
        private static string DescribeKeys(Dictionary<int, string> desired)
        {
            if (desired == null || desired.Count == 0)
            {
                return "neutral";
            }

            List<string> labels = new List<string>(desired.Values);
            labels.Sort(StringComparer.OrdinalIgnoreCase);
            return string.Join(", ", labels.ToArray());
        }
    }
}
