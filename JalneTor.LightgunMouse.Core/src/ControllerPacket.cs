using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace JalneTor.LightgunMouse.Core
{
    /// <summary>
    /// Defaults: 8% stick deadzone, 2% trigger deadzone, d-pad assist on.
    /// </summary>
    public sealed class ControllerMappingSettings
    {
        /// <summary>
        /// ControllerMapper clamps each deadzone into [0, 1] before use, so a negative setting acts
        /// as 0 and a setting of 1 zeroes every stick reading.
        /// </summary>
        public double LeftStickDeadzone { get; set; }
        public double RightStickDeadzone { get; set; }
        /// <summary>
        /// Compared one-sided and without rescaling: with 0.02, a trigger at 0.02 becomes 0, while
        /// 0.03 passes through as 0.03.
        /// </summary>
        public double TriggerDeadzone { get; set; }
        /// <summary>
        /// When true, a held d-pad direction fills a left-stick axis that is zero after the
        /// deadzone; the d-pad button bits are still reported as well.
        /// </summary>
        public bool DpadToLeftStickAssist { get; set; }

        public ControllerMappingSettings()
        {
            LeftStickDeadzone = 0.08;
            RightStickDeadzone = 0.08;
            TriggerDeadzone = 0.02;
            DpadToLeftStickAssist = true;
        }
    }

    /// <summary>
    /// Every flag defaults to false. ParseButtons fills them from camel-case JSON keys, and
    /// ToXbox360Report ORs each pressed flag into its report bit.
    /// </summary>
    public sealed class ControllerButtons
    {
        public bool DpadUp { get; set; }
        public bool DpadDown { get; set; }
        public bool DpadLeft { get; set; }
        public bool DpadRight { get; set; }
        public bool A { get; set; }
        public bool B { get; set; }
        public bool X { get; set; }
        public bool Y { get; set; }
        public bool Lb { get; set; }
        public bool Rb { get; set; }
        public bool Back { get; set; }
        public bool Start { get; set; }
        public bool Guide { get; set; }
        public bool LsClick { get; set; }
        public bool RsClick { get; set; }
    }

    /// <summary>
    /// Sticks hold -1..1 and triggers 0..1 as ParseAxes produces them; ControllerMapper clamps
    /// again, so values assigned directly still end up in range.
    /// </summary>
    public sealed class ControllerAxes
    {
        public double Lx { get; set; }
        public double Ly { get; set; }
        public double Rx { get; set; }
        public double Ry { get; set; }
        public double Lt { get; set; }
        public double Rt { get; set; }
    }

    /// <summary>
    /// One type serves two roles: rotation rate fills only Alpha/Beta/Gamma and acceleration fills
    /// only X/Y/Z, leaving the other three at 0.
    /// </summary>
    public sealed class ControllerVector3
    {
        public double Alpha { get; set; }
        public double Beta { get; set; }
        public double Gamma { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public sealed class ControllerMotion
    {
        public double Yaw { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
        /// <summary>
        /// ParseMotion clamps AimX and AimY to [-1, 1] but stores Yaw, Pitch and Roll as received.
        /// </summary>
        public double AimX { get; set; }
        public double AimY { get; set; }
        public ControllerVector3 RotationRate { get; set; }
        public ControllerVector3 Acceleration { get; set; }
        public bool Absolute { get; set; }
        public bool Recentered { get; set; }
        /// <summary>
        /// ParseMotion floors this at 0, so a negative interval reads as 0.
        /// </summary>
        public double Interval { get; set; }

        /// <summary>
        /// Allocates both vectors so a hand-built instance never has null vectors; ParseMotion
        /// replaces them with freshly parsed ones, zero-filled when a sub-object is absent.
        /// </summary>
        public ControllerMotion()
        {
            RotationRate = new ControllerVector3();
            Acceleration = new ControllerVector3();
        }
    }

    /// <summary>
    /// Constructor leaves strings empty and Buttons/Axes allocated; Motion stays null unless the
    /// message carried a motion object.
    /// </summary>
    public sealed class ControllerPacket
    {
        public int SchemaVersion { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string Profile { get; set; }
        public string SessionId { get; set; }
        public string PairToken { get; set; }
        public string PhoneId { get; set; }
        /// <summary>
        /// Null when "seq" is absent or cannot be converted to a long, for example "abc" or a
        /// number beyond the long range; ControllerMapper copies it to the state unchanged.
        /// </summary>
        public long? Seq { get; set; }
        /// <summary>
        /// Null under the same conditions as Seq; it is the sender's value and is never compared
        /// with LocalReceivedUtc here.
        /// </summary>
        public double? SentAt { get; set; }
        public ControllerButtons Buttons { get; set; }
        public ControllerAxes Axes { get; set; }
        public ControllerMotion Motion { get; set; }
        /// <summary>
        /// Stamped on construction and again in BuildPacket, so it records the local parse time
        /// rather than anything the sender reported.
        /// </summary>
        public DateTime LocalReceivedUtc { get; set; }

        /// <summary>
        /// Strings start as "" and Buttons/Axes start allocated so readers need no null checks on a
        /// freshly built packet.
        /// </summary>
        public ControllerPacket()
        {
            Source = "";
            Type = "";
            Profile = "";
            SessionId = "";
            PairToken = "";
            PhoneId = "";
            Buttons = new ControllerButtons();
            Axes = new ControllerAxes();
            LocalReceivedUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// The envelope returned by TryParseBridgeMessage. Its string fields hold raw text, with "" for
    /// absent keys, and Profile is only normalized on the Packet.
    /// </summary>
    public sealed class ControllerBridgeMessage
    {
        public int SchemaVersion { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public string SessionId { get; set; }
        public string PairToken { get; set; }
        public string PhoneId { get; set; }
        public string Profile { get; set; }
        public ControllerPacket Packet { get; set; }

        /// <summary>
        /// Case-sensitive exact match; only this type gets a Packet built.
        /// </summary>
        public bool IsControllerInput
        {
            get { return Type == "controllerInput"; }
        }
    }

    public static class ControllerPacketParser
    {
        /// <summary>
        /// One instance is reused for every parse; ToBool's numeric branch covers int, long, double
        /// and decimal values.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        /// <summary>
        /// Returns false with a reason for bad JSON, a non-object root, schemaVersion other than 1,
        /// a source other than "jalnetor-controller", or no type. Other types still succeed but with
        /// a null Packet.
        /// </summary>
        public static bool TryParseBridgeMessage(string json, out ControllerBridgeMessage message, out string reason)
        {
            // Both outs are set first, so each failure path returns a null message together with a
            // non-empty reason.
            message = null;
            reason = "";

            Dictionary<string, object> root;
            try
            {
                // JavaScriptSerializer yields Dictionary<string, object> for JSON objects; arrays
                // or scalars fail the cast and leave root null.
                root = Serializer.DeserializeObject(json) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                reason = "invalid JSON: " + ex.Message;
                return false;
            }

            if (root == null)
            {
                reason = "message is not an object";
                return false;
            }

            // ToInt also converts strings, so "schemaVersion": "1" passes the later check just
            // like the number 1.
            int schemaVersion = ToInt(Get(root, "schemaVersion"), 0);
            // Source is read only from the root, never from the packet object, unlike the identity
            // fields below.
            string source = ToStringValue(Get(root, "source"));
            string type = ToStringValue(Get(root, "type"));
            // Accepts both a nested "packet" object and a flat message where the fields sit on the
            // root.
            Dictionary<string, object> packetObject = GetDictionary(root, "packet") ?? root;

            // Whitespace-only counts as missing, so the packet object's type is tried; when
            // packetObject is the root, this repeats the same lookup.
            if (string.IsNullOrWhiteSpace(type))
            {
                type = ToStringValue(Get(packetObject, "type"));
            }

            // Built before validation so every field is read even on messages that are about to be
            // rejected.
            ControllerBridgeMessage parsed = new ControllerBridgeMessage
            {
                SchemaVersion = schemaVersion,
                Source = source,
                Type = type,
                SessionId = FirstString(root, packetObject, "sessionId"),
                PairToken = FirstString(root, packetObject, "pairToken"),
                PhoneId = FirstString(root, packetObject, "phoneId"),
                Profile = FirstString(root, packetObject, "profile")
            };

            // Checks run in this order, so a message with both a bad version and a bad source
            // reports only the version.
            if (schemaVersion != 1)
            {
                reason = "bad schemaVersion: " + schemaVersion.ToString(CultureInfo.InvariantCulture);
                return false;
            }

            // Exact, case-sensitive comparison; "Jalnetor-Controller" is rejected.
            if (source != "jalnetor-controller")
            {
                reason = "bad source: " + (source ?? "null");
                return false;
            }

            if (string.IsNullOrWhiteSpace(type))
            {
                reason = "missing type";
                return false;
            }

            // Any other non-empty type still returns true, with Packet left null.
            if (parsed.IsControllerInput)
            {
                parsed.Packet = BuildPacket(parsed, root, packetObject);
            }

            // Assigned only here, so a false return never exposes a partly validated message.
            message = parsed;
            return true;
        }

        /// <summary>
        /// Identity fields prefer the root, while seq and sentAt prefer the packet object; missing
        /// sections parse to all-false buttons and zero axes.
        /// </summary>
        private static ControllerPacket BuildPacket(
            ControllerBridgeMessage message,
            Dictionary<string, object> root,
            Dictionary<string, object> packetObject)
        {
            // GetDictionary yields null when a key is missing or holds a non-object; the Parse
            // helpers then produce defaults, except ParseMotion.
            Dictionary<string, object> buttons = GetDictionary(packetObject, "buttons");
            Dictionary<string, object> axes = GetDictionary(packetObject, "axes");
            Dictionary<string, object> motion = GetDictionary(packetObject, "motion");

            // The identity strings already come from FirstString as "" rather than null; the ??
            // guards only matter if the message fields were changed afterwards.
            return new ControllerPacket
            {
                SchemaVersion = message.SchemaVersion,
                Source = message.Source ?? "",
                Type = message.Type ?? "",
                Profile = NormalizeProfile(message.Profile),
                SessionId = message.SessionId ?? "",
                PairToken = message.PairToken ?? "",
                PhoneId = message.PhoneId ?? "",
                Seq = ToNullableLong(FirstValue(packetObject, root, "seq")),
                SentAt = ToNullableDouble(FirstValue(packetObject, root, "sentAt")),
                Buttons = ParseButtons(buttons),
                Axes = ParseAxes(axes),
                Motion = ParseMotion(motion),
                LocalReceivedUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// A null dictionary makes every Get return null and every ToBool return false, giving a
        /// packet with no buttons held.
        /// </summary>
        private static ControllerButtons ParseButtons(Dictionary<string, object> obj)
        {
            return new ControllerButtons
            {
                DpadUp = ToBool(Get(obj, "dpadUp")),
                DpadDown = ToBool(Get(obj, "dpadDown")),
                DpadLeft = ToBool(Get(obj, "dpadLeft")),
                DpadRight = ToBool(Get(obj, "dpadRight")),
                A = ToBool(Get(obj, "a")),
                B = ToBool(Get(obj, "b")),
                X = ToBool(Get(obj, "x")),
                Y = ToBool(Get(obj, "y")),
                Lb = ToBool(Get(obj, "lb")),
                Rb = ToBool(Get(obj, "rb")),
                Back = ToBool(Get(obj, "back")),
                Start = ToBool(Get(obj, "start")),
                Guide = ToBool(Get(obj, "guide")),
                LsClick = ToBool(Get(obj, "lsClick")),
                RsClick = ToBool(Get(obj, "rsClick"))
            };
        }

        private static ControllerAxes ParseAxes(Dictionary<string, object> obj)
        {
            return new ControllerAxes
            {
                Lx = Clamp1(ToDouble(Get(obj, "lx"))),
                Ly = Clamp1(ToDouble(Get(obj, "ly"))),
                Rx = Clamp1(ToDouble(Get(obj, "rx"))),
                Ry = Clamp1(ToDouble(Get(obj, "ry"))),
                Lt = Clamp01(ToDouble(Get(obj, "lt"))),
                Rt = Clamp01(ToDouble(Get(obj, "rt")))
            };
        }

        private static ControllerMotion ParseMotion(Dictionary<string, object> obj)
        {
            // No motion object gives null motion, unlike buttons and axes which fall back to
            // defaults.
            if (obj == null)
            {
                return null;
            }

            return new ControllerMotion
            {
                Yaw = ToDouble(Get(obj, "yaw")),
                Pitch = ToDouble(Get(obj, "pitch")),
                Roll = ToDouble(Get(obj, "roll")),
                AimX = Clamp1(ToDouble(Get(obj, "aimX"))),
                AimY = Clamp1(ToDouble(Get(obj, "aimY"))),
                RotationRate = ParseRotationRate(GetDictionary(obj, "rotationRate")),
                Acceleration = ParseAcceleration(GetDictionary(obj, "acceleration")),
                Absolute = ToBool(Get(obj, "absolute")),
                Recentered = ToBool(Get(obj, "recentered")),
                Interval = Math.Max(0.0, ToDouble(Get(obj, "interval")))
            };
        }

        /// <summary>
        /// A null dictionary yields all zeros; this never sets X, Y or Z.
        /// </summary>
        private static ControllerVector3 ParseRotationRate(Dictionary<string, object> obj)
        {
            return new ControllerVector3
            {
                Alpha = ToDouble(Get(obj, "alpha")),
                Beta = ToDouble(Get(obj, "beta")),
                Gamma = ToDouble(Get(obj, "gamma"))
            };
        }

        /// <summary>
        /// Reads the keys x, y and z from the acceleration object, which is separate from the
        /// button keys with the same names.
        /// </summary>
        private static ControllerVector3 ParseAcceleration(Dictionary<string, object> obj)
        {
            return new ControllerVector3
            {
                X = ToDouble(Get(obj, "x")),
                Y = ToDouble(Get(obj, "y")),
                Z = ToDouble(Get(obj, "z"))
            };
        }

        /// <summary>
        /// Any non-blank profile passes through unchanged; blank or null becomes "".
        /// </summary>
        private static string NormalizeProfile(string profile)
        {
            if (profile == "retro" || profile == "3d") return profile;
            // Blank text becomes ""; other text is kept verbatim, so " retro " keeps its spaces.
            return string.IsNullOrWhiteSpace(profile) ? "" : profile;
        }

        /// <summary>
        /// A JSON null and a missing key both come back as null, so callers cannot tell them apart.
        /// </summary>
        private static object Get(Dictionary<string, object> dict, string key)
        {
            if (dict == null) return null;
            object value;
            return dict.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Falls back to the second dictionary only when the key is missing or JSON null in the
        /// first; an empty string still counts as present.
        /// </summary>
        private static object FirstValue(
            Dictionary<string, object> first,
            Dictionary<string, object> second,
            string key)
        {
            object value = Get(first, key);
            return value ?? Get(second, key);
        }

        private static string FirstString(
            Dictionary<string, object> first,
            Dictionary<string, object> second,
            string key)
        {
            return ToStringValue(FirstValue(first, second, key));
        }

        private static Dictionary<string, object> GetDictionary(Dictionary<string, object> dict, string key)
        {
            // The `as` cast turns arrays, strings and numbers into null, so a "packet" that is not
            // an object makes TryParseBridgeMessage fall back to the root.
            return Get(dict, key) as Dictionary<string, object>;
        }

        private static string ToStringValue(object value)
        {
            // Non-string values are rendered with the invariant culture, e.g. a phoneId of 42
            // becomes "42" and a JSON true becomes "True".
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Non-numeric or overflowing values return the fallback instead of throwing, so a bad
        /// schemaVersion is reported as 0.
        /// </summary>
        private static int ToInt(object value, int fallback)
        {
            if (value == null) return fallback;
            try
            {
                // Conversion failures, such as a non-numeric string or overflow, land in the catch
                // below.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return fallback;
            }
        }

        private static long? ToNullableLong(object value)
        {
            if (value == null) return null;
            try
            {
                // Numeric strings are parsed, so "seq": "5" gives 5; anything Convert rejects
                // becomes null rather than an error.
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        private static double? ToNullableDouble(object value)
        {
            if (value == null) return null;
            try
            {
                // Uses invariant culture, so "0.5" parses the same on every machine locale; JSON
                // booleans convert to 1 or 0.
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Missing or unparseable numbers read as 0, so a malformed axis reads as centred.
        /// </summary>
        private static double ToDouble(object value)
        {
            double? parsed = ToNullableDouble(value);
            return parsed.HasValue ? parsed.Value : 0;
        }

        /// <summary>
        /// Accepts JSON booleans, nonzero numbers, and the strings "true"/"false" in any case;
        /// anything else is false.
        /// </summary>
        private static bool ToBool(object value)
        {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            if (value is int || value is long || value is double || value is decimal)
            {
                // Any nonzero number is pressed, e.g. 1, -1 or 0.2 is true and 0 or 0.0 is false.
                return Math.Abs(Convert.ToDouble(value, CultureInfo.InvariantCulture)) > double.Epsilon;
            }

            bool parsed;
            // bool.TryParse ignores case, so "TRUE" is pressed, while "1", "yes" or an object come
            // out false.
            return bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out parsed) && parsed;
        }

        /// <summary>
        /// Same bounds as the mapper's copy; the axes are clamped here and then clamped again in
        /// ControllerMapper.
        /// </summary>
        private static double Clamp1(double value)
        {
            if (value > 1.0) return 1.0;
            if (value < -1.0) return -1.0;
            return value;
        }

        private static double Clamp01(double value)
        {
            if (value > 1.0) return 1.0;
            if (value < 0.0) return 0.0;
            return value;
        }
    }
}
