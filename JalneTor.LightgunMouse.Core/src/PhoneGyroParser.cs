/*
 * Turns JSON text from the phone bridge into a validated BridgeMessage and, for phone-gyro
 * messages, into a PhoneGyroPacket holding orientation and button state. TryParseBridgeMessage
 * deserializes the text into nested dictionaries and reads header fields from the root or from an
 * optional nested "packet" object. It validates those fields and only then calls BuildPacket.
 * BuildPacket reads a compact "lg" object when one is present; otherwise it searches several
 * alternative key names across the buttons object, the packet object and the root. Every lookup
 * goes through small helpers that return null or a default for absent keys or unconvertible
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace JalneTor.LightgunMouse.Core {
    public static class PhoneGyroParser {
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        /// <summary>
        /// On the first failure this returns false with a reason and a null message; on success the
        /// reason stays empty. A BridgeMessage is built before the checks run, but it is handed out
        /// only when every check passes.
        /// </summary>
        public static bool TryParseBridgeMessage(string json, out BridgeMessage message, out string reason) {
            message = null;
            reason = "";

            Dictionary<string, object> root;
            try {
                // A JSON array or scalar is not a Dictionary, so the cast yields null here and the
                // failure is reported below.
                root = Serializer.DeserializeObject(json) as Dictionary<string, object>;
            } catch (Exception ex) {
                reason = "invalid JSON: " + ex.Message;
                return false;
            }

            if (root == null) {
                reason = "message is not an object";
                return false;
            }

            // A missing or unconvertible schemaVersion becomes 0 and then fails the version check;
            // a string such as "1" converts to 1 and passes.
            int schemaVersion = ToInt(Get(root, "schemaVersion"), 0);
            string source = ToStringValue(Get(root, "source"));
            string type = ToStringValue(Get(root, "type"));
            // Without a nested "packet" object the root serves as the packet, so flat and wrapped
            // messages are read by the same code.
            Dictionary<string, object> packetObject = GetDictionary(root, "packet") ?? root;

            // A type on the root wins; the packet's type is used only when the root's type is
            // missing or blank.
            if (string.IsNullOrWhiteSpace(type)) {
                type = ToStringValue(Get(packetObject, "type"));
            }

            // The three IDs are read from the root first and from the packet only when the root
            // lacks them. This is the reverse of the order used for seq and the timestamps in
            // BuildPacket.
            BridgeMessage parsed = new BridgeMessage {
                SchemaVersion = schemaVersion,
                Source = source,
                Type = type,
                SessionId = FirstString(root, packetObject, "sessionId"),
                PairToken = FirstString(root, packetObject, "pairToken"),
                PhoneId = FirstString(root, packetObject, "phoneId")
            };

            if (schemaVersion != 1) {
                reason = "bad schemaVersion: " + schemaVersion.ToString(CultureInfo.InvariantCulture);
                return false;
            }
            if (source != "phone-gyro") {
                reason = "bad source: " + (source ?? "null");
                return false;
            }
            if (string.IsNullOrWhiteSpace(type)) {
                reason = "missing type";
                return false;
            }

            // Messages of any other type still succeed, but no packet is built for them.
            if (parsed.IsPhoneGyro) {
                parsed.Packet = BuildPacket(parsed, root, packetObject);
            }

            message = parsed;
            return true;
        }

        /// <summary>
        /// A compact "lg" object takes over completely: when it is present, "orientation",
        /// "buttons" and every root-level or packet-level fallback key are ignored.
        /// </summary>
        private static PhoneGyroPacket BuildPacket(BridgeMessage message, Dictionary<string, object> root, Dictionary<string, object> packetObject) {
            Dictionary<string, object> compact = GetDictionary(packetObject, "lg");
            var orientationObject = GetDictionary(packetObject, "orientation");
            var buttonsObject = GetDictionary(packetObject, "buttons");

            var orientation = new PhoneOrientation();
            var buttons = new PhoneButtons();

            if (compact != null) {
                orientation.Alpha = ToNullableDouble(Get(compact, "a"));
                orientation.Beta = ToNullableDouble(Get(compact, "b"));
                orientation.Gamma = ToNullableDouble(Get(compact, "g"));
                orientation.Absolute = ToNullableBool(Get(compact, "abs"));

                buttons.Trigger = ToBool(Get(compact, "trg"));
                // Recenter is true if any of the three keys holds a truthy value, as defined by
                // ToBool.
                buttons.Recenter = AnyBool(Get(compact, "rec"), Get(compact, "resetCalibration"), Get(compact, "resetCenter"));
                buttons.Start = ToBool(Get(compact, "ent"));
                // Enter mirrors Start in every branch.
                buttons.Enter = buttons.Start;
                // Availability depends only on whether the key exists, so "a2": null or "a2":
                // false still marks Action2 as available.
                buttons.Action2Available = Contains(compact, "a2");
                buttons.Action2 = ToBool(Get(compact, "a2"));
            } else {
                // Orientation fields missing from the object stay null; with no orientation object
                // at all, every field stays null.
                if (orientationObject != null) {
                    orientation.Alpha = ToNullableDouble(Get(orientationObject, "alpha"));
                    orientation.Beta = ToNullableDouble(Get(orientationObject, "beta"));
                    orientation.Gamma = ToNullableDouble(Get(orientationObject, "gamma"));
                    orientation.Absolute = ToNullableBool(Get(orientationObject, "absolute"));
                }

                if (buttonsObject != null) {
                    // The first truthy value among the listed keys sets the flag, and false values
                    // do not block later keys.
                    buttons.Trigger = AnyBool(
                        Get(buttonsObject, "trigger"),
                        Get(buttonsObject, "fire"),
                        Get(buttonsObject, "shoot"),
                        Get(packetObject, "trigger"),
                        Get(root, "trigger"));
                    buttons.Recenter = AnyBool(
                        Get(buttonsObject, "recenter"),
                        Get(buttonsObject, "resetCalibration"),
                        Get(buttonsObject, "resetCenter"),
                        Get(buttonsObject, "center"),
                        Get(buttonsObject, "calibrate"),
                        Get(packetObject, "recenter"),
                        Get(packetObject, "resetCalibration"),
                        Get(packetObject, "resetCenter"),
                        Get(root, "recenter"),
                        Get(root, "resetCalibration"),
                        Get(root, "resetCenter"));
                    // An explicit "start" key decides Start on its own, even when false. For
                    // example, {"start": false, "enter": true} gives Start false, while the same
                    // message without "start" gives true.
                    object startValue = Get(buttonsObject, "start");
                    if (startValue != null) {
                        buttons.Start = ToBool(startValue);
                    } else {
                        buttons.Start = AnyBool(
                            Get(buttonsObject, "enter"),
                            Get(buttonsObject, "menu"),
                            Get(packetObject, "start"),
                            Get(packetObject, "enter"),
                            Get(root, "start"),
                            Get(root, "enter"));
                    }
                    buttons.Enter = buttons.Start;
                    // Precedence is buttons.action2, then buttons.a2, then action2 and a2 on the
                    // packet or root. A JSON null counts as absent for the value, but on the
                    // packet or root it still counts as present for Action2Available.
                    object action2Value = Get(buttonsObject, "action2");
                    if (action2Value == null) {
                        action2Value = Get(buttonsObject, "a2");
                    }
                    buttons.Action2Available = action2Value != null
                        || Contains(packetObject, "action2")
                        || Contains(packetObject, "a2")
                        || Contains(root, "action2")
                        || Contains(root, "a2");
                    buttons.Action2 = ToBool(action2Value
                        ?? FirstValue(packetObject, root, "action2")
                        ?? FirstValue(packetObject, root, "a2"));
                } else {
                    // Without a buttons object, the button flags come only from top-level keys on
                    // the packet and the root.
                    buttons.Trigger = AnyBool(Get(packetObject, "trigger"), Get(root, "trigger"));
                    buttons.Recenter = AnyBool(Get(packetObject, "recenter"), Get(packetObject, "resetCalibration"), Get(packetObject, "resetCenter"), Get(root, "recenter"), Get(root, "resetCalibration"), Get(root, "resetCenter"));
                    buttons.Start = AnyBool(Get(packetObject, "start"), Get(packetObject, "enter"), Get(root, "start"), Get(root, "enter"));
                    buttons.Enter = buttons.Start;
                    buttons.Action2Available = Contains(packetObject, "action2")
                        || Contains(packetObject, "a2")
                        || Contains(root, "action2")
                        || Contains(root, "a2");
                    buttons.Action2 = ToBool(FirstValue(packetObject, root, "action2")
                        ?? FirstValue(packetObject, root, "a2"));
                }
            }

            // seq, sentAt and receivedAt are read from the packet before the root.
            // LocalReceivedUtc records the parse time on this machine, not the phone's clock.
            return new PhoneGyroPacket {
                SchemaVersion = message.SchemaVersion,
                Source = message.Source,
                Type = message.Type,
                SessionId = message.SessionId ?? "",
                PairToken = message.PairToken ?? "",
                PhoneId = message.PhoneId ?? "",
                Seq = ToNullableLong(FirstValue(packetObject, root, "seq")),
                SentAt = ToNullableDouble(FirstValue(packetObject, root, "sentAt")),
                ReceivedAt = ToNullableDouble(FirstValue(packetObject, root, "receivedAt")),
                Orientation = orientation,
                Buttons = buttons,
                LocalReceivedUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// A null dictionary is accepted, so optional sub-objects can be passed straight in. An
        /// absent key and a JSON null both give null.
        /// </summary>
        private static object Get(Dictionary<string, object> dict, string key) {
            if (dict == null) return null;
            object value;
            return dict.TryGetValue(key, out value) ? value : null;
        }

        private static object FirstValue(Dictionary<string, object> first, Dictionary<string, object> second, string key) {
            return Get(first, key) ?? Get(second, key);
        }

        private static string FirstString(Dictionary<string, object> first, Dictionary<string, object> second, string key) {
            return ToStringValue(FirstValue(first, second, key));
        }

        /// <summary>
        /// Gives null when the value exists but is not a JSON object.
        /// </summary>
        private static Dictionary<string, object> GetDictionary(Dictionary<string, object> dict, string key) {
            return Get(dict, key) as Dictionary<string, object>;
        }

        private static bool Contains(Dictionary<string, object> dict, string key) {
            return dict != null && dict.ContainsKey(key);
        }

        private static string ToStringValue(object value) {
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Any conversion failure, such as "abc" or an out-of-range number, returns the fallback.
        /// </summary>
        private static int ToInt(object value, int fallback) {
            if (value == null) return fallback;
            try {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            } catch {
                return fallback;
            }
        }

        private static long? ToNullableLong(object value) {
            if (value == null) return null;
            try {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            } catch {
                return null;
            }
        }

        private static double? ToNullableDouble(object value) {
            if (value == null) return null;
            try {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            } catch {
                return null;
            }
        }

        private static bool? ToNullableBool(object value) {
            return value == null ? (bool?)null : ToBool(value);
        }

        /// <summary>
        /// Accepts real booleans, the strings "true" and "false" in any case, and numbers or
        /// numeric strings, where a nonzero value is true. So 1 and "0.5" give true, 0 and "0" give
        /// false, and anything else, such as "yes", gives false.
        /// </summary>
        private static bool ToBool(object value) {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            string s = Convert.ToString(value, CultureInfo.InvariantCulture);
            bool b;
            if (bool.TryParse(s, out b)) return b;
            double d;
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return Math.Abs(d) > double.Epsilon;
            return false;
        }

        /// <summary>
        /// Stops at the first truthy value; a null array or an empty argument list gives false.
        /// </summary>
        private static bool AnyBool(params object[] values) {
            if (values == null) return false;
            foreach (object value in values) {
                if (ToBool(value)) return true;
            }
            return false;
        }
    }
}
