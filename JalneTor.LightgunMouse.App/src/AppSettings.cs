/*
 * Holds every user-tunable setting, loads it from and saves it to config.json as JSON, and keeps
 * phone button bindings per profile. Load deserializes, forces ShowReticle on when its key is
 * absent and then runs Normalize, which puts modes, relative-mode numbers and names back to
 * defaults when they are out of range and normalizes each stored binding. The storage root is
 * resolved again on every read of StorageRoot or ConfigPath: the roaming data folder if a test
 * write there succeeds, else a user-data folder beside the executable. Save writes indented JSON
 * from a small formatter that only reformats text outside string values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace JalneTor.LightgunMouse.App
{
    /// <summary>
    /// Three bound actions per profile, stored as catalog names or key bindings; the constructor
    /// fills the defaults that Normalize falls back to for blank values.
    /// </summary>
    public sealed class PhoneButtonBindings
    {
        public string Fire { get; set; }
        public string Start { get; set; }
        public string Action2 { get; set; }

        public PhoneButtonBindings()
        {
            Fire = PhoneButtonBindingCatalog.LeftClick;
            Start = PhoneButtonBindingCatalog.Enter;
            Action2 = PhoneButtonBindingCatalog.GamepadB;
        }

        /// <summary>
        /// Each slot goes through the catalog's Normalize with its own default, so a blank value
        /// returns to that default and unknown text becomes a key binding.
        /// </summary>
        public void Normalize()
        {
            Fire = PhoneButtonBindingCatalog.Normalize(Fire, PhoneButtonBindingCatalog.LeftClick);
            Start = PhoneButtonBindingCatalog.Normalize(Start, PhoneButtonBindingCatalog.Enter);
            Action2 = PhoneButtonBindingCatalog.Normalize(Action2, PhoneButtonBindingCatalog.GamepadB);
        }
    }

    /// <summary>
    /// Plain data for the serializer: each public instance property with a setter is written by
    /// Save and read by Load, so a renamed property comes back at its constructor default on the
    /// next load.
    /// </summary>
    public sealed class AppSettings
    {
        /// <summary>
        /// Mode values are compared exactly and case-sensitively in Normalize; any other stored
        /// string falls back to AbsoluteCursor or InspectOnly.
        /// </summary>
        public const string OutputModeAbsoluteCursor = "AbsoluteCursor";
        public const string OutputModeRelativeMouse = "RelativeMouse";
        public const string ControllerOutputInspectOnly = "InspectOnly";
        public const string ControllerOutputKeyboardTest = "KeyboardTest";
        public const string ControllerOutputVirtualXbox = "VirtualXbox";

        public string ProfileName { get; set; }
        public string MouseOutputMode { get; set; }
        public double SensitivityX { get; set; }
        public double SensitivityY { get; set; }
        public double Smoothing { get; set; }
        public double Deadzone { get; set; }
        public bool InvertX { get; set; }
        public bool InvertY { get; set; }
        public double EdgeSnap { get; set; }
        public double AimOffsetX { get; set; }
        public double AimOffsetY { get; set; }
        public double RelativeSensitivityX { get; set; }
        public double RelativeSensitivityY { get; set; }
        public double RelativeDeadzoneDegrees { get; set; }
        public double RelativeSmoothing { get; set; }
        public double RelativeMaxPixelsPerTick { get; set; }
        public string ControllerOutputMode { get; set; }
        public string PreferredMode { get; set; }
        public bool ShowReticle { get; set; }
        public bool OffscreenReloadEnabled { get; set; }
        public Dictionary<string, PhoneButtonBindings> PhoneButtonBindingsByProfile { get; set; }

        /// <summary>
        /// Normalize repeats several of these literals as its restore values, so a changed default
        /// needs the same change there.
        /// </summary>
        public AppSettings()
        {
            ProfileName = "Default Lightgun";
            MouseOutputMode = OutputModeAbsoluteCursor;
            SensitivityX = 1.0;
            SensitivityY = 1.0;
            Smoothing = 0.20;
            Deadzone = 0.006;
            InvertX = false;
            InvertY = false;
            EdgeSnap = 0.02;
            AimOffsetX = 0.0;
            AimOffsetY = 0.0;
            RelativeSensitivityX = 18.0;
            RelativeSensitivityY = 18.0;
            RelativeDeadzoneDegrees = 0.02;
            RelativeSmoothing = 0.15;
            RelativeMaxPixelsPerTick = 80.0;
            ControllerOutputMode = ControllerOutputInspectOnly;
            PreferredMode = "Phone Gyro";
            ShowReticle = true;
            OffscreenReloadEnabled = false;
            PhoneButtonBindingsByProfile = new Dictionary<string, PhoneButtonBindings>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Roaming location preferred by ResolveStorageRoot.
        /// </summary>
        public static string AppDataRoot
        {
            get
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(appData, "JalneTor", "LightgunMouse");
            }
        }

        public static string ConfigPath
        {
            get { return Path.Combine(StorageRoot, "config.json"); }
        }

        /// <summary>
        /// Not cached: every read creates and deletes a test file, so Load, which reads ConfigPath
        /// twice, runs the folder test twice.
        /// </summary>
        public static string StorageRoot
        {
            get
            {
                return ResolveStorageRoot();
            }
        }

        public static AppSettings Load()
        {
            try
            {
                if (!File.Exists(ConfigPath))
                {
                    return new AppSettings();
                }

                string json = File.ReadAllText(ConfigPath);
                // A plain text search of the whole file, so the name anywhere, even inside a
                // string value, counts as present; when absent, ShowReticle is forced to true.
                bool hasShowReticle = json.IndexOf("\"ShowReticle\"", StringComparison.OrdinalIgnoreCase) >= 0;
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // A JSON null gives null and falls back to defaults; a parse or read error lands
                // in the catch below, which discards the whole file for defaults.
                AppSettings settings = serializer.Deserialize<AppSettings>(json) ?? new AppSettings();

                if (!hasShowReticle)
                {
                    settings.ShowReticle = true;
                }

                settings.Normalize();
                return settings;
            }
            catch
            {
                return new AppSettings();
            }
        }

        public void Save()
        {
            // Unlike Load, nothing here is caught: an unwritable folder or file throws to the
            // caller.
            Directory.CreateDirectory(StorageRoot);
            var serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(this);
            File.WriteAllText(ConfigPath, PrettyJson(json));
        }

        /// <summary>
        /// Blank profile names share the Default Lightgun entry. A missing or null entry is created
        /// with defaults and stored, so the returned object is the live one Save will write, and it
        /// is normalized in place on every call.
        /// </summary>
        public PhoneButtonBindings GetPhoneButtonBindings(string profileName)
        {
            if (PhoneButtonBindingsByProfile == null)
            {
                PhoneButtonBindingsByProfile = new Dictionary<string, PhoneButtonBindings>(StringComparer.OrdinalIgnoreCase);
            }

            string key = string.IsNullOrWhiteSpace(profileName) ? "Default Lightgun" : profileName;
            PhoneButtonBindings bindings;
            if (!PhoneButtonBindingsByProfile.TryGetValue(key, out bindings) || bindings == null)
            {
                bindings = new PhoneButtonBindings();
                PhoneButtonBindingsByProfile[key] = bindings;
            }

            bindings.Normalize();
            return bindings;
        }

        private void Normalize()
        {
            // Exact, case-sensitive comparison: "relativemouse" becomes AbsoluteCursor.
            if (MouseOutputMode != OutputModeRelativeMouse)
            {
                MouseOutputMode = OutputModeAbsoluteCursor;
            }

            // Only the relative-mode numbers are range checked: sensitivity and max pixels must be
            // above zero, while deadzone and smoothing may be zero. The absolute-mode numbers pass
            // through unchanged.
            if (RelativeSensitivityX <= 0.0) RelativeSensitivityX = 18.0;
            if (RelativeSensitivityY <= 0.0) RelativeSensitivityY = 18.0;
            if (RelativeDeadzoneDegrees < 0.0) RelativeDeadzoneDegrees = 0.02;
            if (RelativeSmoothing < 0.0) RelativeSmoothing = 0.15;
            if (RelativeMaxPixelsPerTick <= 0.0) RelativeMaxPixelsPerTick = 80.0;
            if (string.IsNullOrWhiteSpace(ProfileName)) ProfileName = "Default Lightgun";
            if (ControllerOutputMode != ControllerOutputKeyboardTest && ControllerOutputMode != ControllerOutputVirtualXbox)
            {
                ControllerOutputMode = ControllerOutputInspectOnly;
            }
            if (string.IsNullOrWhiteSpace(PreferredMode)) PreferredMode = "Phone Gyro";
            if (PhoneButtonBindingsByProfile == null)
            {
                PhoneButtonBindingsByProfile = new Dictionary<string, PhoneButtonBindings>(StringComparer.OrdinalIgnoreCase);
            }

            // Null entries are left in place; GetPhoneButtonBindings replaces one when its profile
            // is asked for.
            foreach (PhoneButtonBindings bindings in PhoneButtonBindingsByProfile.Values)
            {
                if (bindings != null)
                {
                    bindings.Normalize();
                }
            }
        }

        /// <summary>
        /// The fallback folder beside the executable gets no write test, and a failure to create it
        /// throws to whoever read StorageRoot.
        /// </summary>
        private static string ResolveStorageRoot()
        {
            if (CanUseDirectory(AppDataRoot))
            {
                return AppDataRoot;
            }

            string fallback = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "user-data");
            Directory.CreateDirectory(fallback);
            return fallback;
        }

        /// <summary>
        /// Creates the folder, then writes and deletes a marker file; any exception, including a
        /// failed delete after a good write, gives false.
        /// </summary>
        private static bool CanUseDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                string testFile = Path.Combine(path, ".write-test");
                File.WriteAllText(testFile, "ok");
                File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Indents the serializer's compact output by two spaces per level. Outside strings, an
        /// opening brace or bracket is followed by a newline and deeper indent, a closing one is
        /// preceded by a newline and shallower indent, commas end the line and colons gain a
        /// trailing space. Example: "{}" becomes a brace, a line of two spaces, then the closing
        /// brace on a third line.
        /// </summary>
        private static string PrettyJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return "{}";

            int indent = 0;
            bool inString = false;
            bool escaped = false;
            var sb = new StringBuilder();

            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];

                // A quote escaped by a backslash does not toggle string state. An escaped
                // backslash escapes nothing, so a string may end in one.
                if (c == '"' && !escaped)
                {
                    inString = !inString;
                }
                escaped = inString && !escaped && c == '\\';

                // A closing quote has already switched inString off, so it is copied by the final
                // Append below, not here.
                if (inString)
                {
                    sb.Append(c);
                    continue;
                }

                if (c == '{' || c == '[')
                {
                    sb.Append(c);
                    sb.AppendLine();
                    indent++;
                    sb.Append(new string(' ', indent * 2));
                    continue;
                }

                if (c == '}' || c == ']')
                {
                    sb.AppendLine();
                    // Clamped so unbalanced closers never give a negative indent.
                    indent = Math.Max(0, indent - 1);
                    sb.Append(new string(' ', indent * 2));
                    sb.Append(c);
                    continue;
                }

                if (c == ',')
                {
                    sb.Append(c);
                    sb.AppendLine();
                    sb.Append(new string(' ', indent * 2));
                    continue;
                }

                if (c == ':')
                {
                    sb.Append(": ");
                    continue;
                }

                // Any other character, whitespace included, is copied as is.
                sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
