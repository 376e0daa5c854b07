/*
 * Tests for the app layer. They cover settings saved to and loaded from the real config file,
 * including repair of bad values, per-profile phone button bindings and their catalog, the
 * logger's tail reader, locating the shipped demo page, and the keyboard-test controller output.
 * Config tests go through WithConfig, which swaps the user's file in and back out. Because of
 * that, and the shared storage folder, tests run one at a time.
 */
using System;
using System.IO;
using JalneTor.LightgunMouse.App;
using JalneTor.LightgunMouse.Core;
using JalneTor.LightgunMouse.WindowsInput;
using Xunit;

// Settings and logs share one storage folder whose write probe is not safe to run twice at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalneTor.LightgunMouse.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Runs a test against the real config path and puts the user's file back afterwards.
        /// </summary>
        private static void WithConfig(string contents, Action test)
        {
            // The real path is used, so the test reads and writes the same file the app does.
            string path = AppSettings.ConfigPath;
            // Null records that no file existed, so the finally block deletes instead of
            // restoring.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // A null contents value simulates a first run with no config file.
                if (contents == null) File.Delete(path);
                else File.WriteAllText(path, contents);
                test();
            }
            finally
            {
                // Runs even when an assertion inside test() throws, so a failing test still
                // restores the user's file.
                if (saved == null) File.Delete(path);
                else File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void SettingsSurviveSaveAndLoad()
        {
            WithConfig(null, delegate
            {
                // The profile name holds braces, quotes and a comma so that the round trip checks
                // escaping in the saved format.
                AppSettings settings = new AppSettings
                {
                    ProfileName = "Cabinet {2}, \"left\"",
                    MouseOutputMode = AppSettings.OutputModeRelativeMouse,
                    SensitivityX = 1.25,
                    InvertY = true,
                    AimOffsetX = -0.1,
                    RelativeMaxPixelsPerTick = 40,
                    ControllerOutputMode = AppSettings.ControllerOutputKeyboardTest,
                    PreferredMode = "Controller",
                    ShowReticle = false,
                    OffscreenReloadEnabled = true
                };
                // The returned object is the one stored in the settings, so the edits below are
                // saved without a separate set call.
                PhoneButtonBindings bindings = settings.GetPhoneButtonBindings("Cabinet");
                bindings.Fire = "Key:F5";
                bindings.Action2 = PhoneButtonBindingCatalog.Space;
                settings.Save();

                AppSettings loaded = AppSettings.Load();
                Assert.Equal("Cabinet {2}, \"left\"", loaded.ProfileName);
                Assert.Equal(AppSettings.OutputModeRelativeMouse, loaded.MouseOutputMode);
                Assert.Equal(1.25, loaded.SensitivityX);
                Assert.True(loaded.InvertY);
                Assert.Equal(-0.1, loaded.AimOffsetX);
                Assert.Equal(40.0, loaded.RelativeMaxPixelsPerTick);
                Assert.Equal(AppSettings.ControllerOutputKeyboardTest, loaded.ControllerOutputMode);
                Assert.Equal("Controller", loaded.PreferredMode);
                Assert.False(loaded.ShowReticle);
                Assert.True(loaded.OffscreenReloadEnabled);
                PhoneButtonBindings loadedBindings = loaded.GetPhoneButtonBindings("Cabinet");
                Assert.Equal("Key:F5", loadedBindings.Fire);
                // Start was never assigned, so after the round trip it still has its default,
                // Enter.
                Assert.Equal(PhoneButtonBindingCatalog.Enter, loadedBindings.Start);
                Assert.Equal(PhoneButtonBindingCatalog.Space, loadedBindings.Action2);
            });
        }

        /// <summary>
        /// Three load failures: no file, malformed JSON, and a JSON null literal. Each must yield
        /// default settings.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("{ not json")]
        [InlineData("null")]
        public void LoadFallsBackToDefaults(string contents)
        {
            WithConfig(contents, delegate
            {
                AppSettings loaded = AppSettings.Load();
                Assert.Equal("Default Lightgun", loaded.ProfileName);
                Assert.Equal(AppSettings.OutputModeAbsoluteCursor, loaded.MouseOutputMode);
                Assert.True(loaded.ShowReticle);
            });
        }

        [Fact]
        public void LoadRepairsUnknownAndOutOfRangeValues()
        {
            // Each value is either unknown or outside its allowed range. The assertions below show
            // the repair chosen for each.
            WithConfig("{\"MouseOutputMode\":\"Weird\",\"ControllerOutputMode\":\"relativemouse\",\"RelativeSensitivityX\":0,"
                + "\"RelativeSensitivityY\":-2,\"RelativeDeadzoneDegrees\":-1,\"RelativeSmoothing\":0,\"RelativeMaxPixelsPerTick\":-1,"
                + "\"ProfileName\":\"  \",\"PreferredMode\":\"\",\"PhoneButtonBindingsByProfile\":{\"Old\":{\"Fire\":\" \",\"Start\":\"F9\"}}}", delegate
            {
                AppSettings loaded = AppSettings.Load();
                Assert.Equal(AppSettings.OutputModeAbsoluteCursor, loaded.MouseOutputMode);
                // "relativemouse" is a mouse mode, not a controller mode, so it is replaced by
                // InspectOnly.
                Assert.Equal(AppSettings.ControllerOutputInspectOnly, loaded.ControllerOutputMode);
                Assert.Equal(18.0, loaded.RelativeSensitivityX);
                Assert.Equal(18.0, loaded.RelativeSensitivityY);
                Assert.Equal(0.02, loaded.RelativeDeadzoneDegrees);
                // Zero smoothing is in range and kept as is, unlike the zero sensitivity, which is
                // reset to 18.
                Assert.Equal(0.0, loaded.RelativeSmoothing);
                Assert.Equal(80.0, loaded.RelativeMaxPixelsPerTick);
                Assert.Equal("Default Lightgun", loaded.ProfileName);
                Assert.Equal("Phone Gyro", loaded.PreferredMode);
                Assert.True(loaded.ShowReticle);
                // A blank Fire binding falls back to LeftClick. A bare key name such as "F9" gains
                // the "Key:" prefix.
                Assert.Equal(PhoneButtonBindingCatalog.LeftClick, loaded.PhoneButtonBindingsByProfile["Old"].Fire);
                Assert.Equal("Key:F9", loaded.PhoneButtonBindingsByProfile["Old"].Start);
            });
        }

        [Fact]
        public void BindingsForABlankOrNewProfileAreTheDefaults()
        {
            AppSettings settings = new AppSettings();
            // A whitespace profile name maps to the default profile, stored under the lower-case
            // key "default lightgun". Assert.Same shows the stored object itself is returned.
            PhoneButtonBindings blank = settings.GetPhoneButtonBindings(" ");
            Assert.Same(blank, settings.PhoneButtonBindingsByProfile["default lightgun"]);
            Assert.Equal(PhoneButtonBindingCatalog.LeftClick, blank.Fire);
            Assert.Equal(PhoneButtonBindingCatalog.Enter, blank.Start);
            Assert.Equal(PhoneButtonBindingCatalog.GamepadB, blank.Action2);

            // With the dictionary nulled, GetPhoneButtonBindings recreates it. Finding "NEW" after
            // adding "New" shows the keys compare case-insensitively.
            settings.PhoneButtonBindingsByProfile = null;
            Assert.Equal(PhoneButtonBindingCatalog.GamepadB, settings.GetPhoneButtonBindings("New").Action2);
            Assert.True(settings.PhoneButtonBindingsByProfile.ContainsKey("NEW"));
        }

        [Fact]
        public void CatalogNormalizesAndClassifiesBindings()
        {
            // An exact catalog name is kept. With a leading space it no longer matches, so it is
            // trimmed and treated as a key name.
            Assert.Equal("Enter", PhoneButtonBindingCatalog.Normalize("Enter", "x"));
            Assert.Equal("Key:Enter", PhoneButtonBindingCatalog.Normalize(" Enter", "x"));
            Assert.Equal("Key:F5", PhoneButtonBindingCatalog.Normalize(" key: F5 ", "x"));
            // An empty key after the prefix is kept, and so is the catalog's own SpecificKey
            // entry, which gets the prefix too.
            Assert.Equal("Key:", PhoneButtonBindingCatalog.Normalize("key:", "x"));
            Assert.Equal("Key:Specific key...", PhoneButtonBindingCatalog.Normalize(PhoneButtonBindingCatalog.SpecificKey, "x"));
            Assert.Equal("x", PhoneButtonBindingCatalog.Normalize("  ", "x"));
            Assert.Equal("x", PhoneButtonBindingCatalog.Normalize(null, "x"));

            Assert.True(PhoneButtonBindingCatalog.IsGamepad("Gamepad R3"));
            // IsGamepad matches case-sensitively. IsKeyboard accepts the "Key:" prefix in any case
            // and returns false for null.
            Assert.False(PhoneButtonBindingCatalog.IsGamepad("gamepad a"));
            Assert.False(PhoneButtonBindingCatalog.IsGamepad("Enter"));
            Assert.True(PhoneButtonBindingCatalog.IsKeyboard("kEy:"));
            Assert.False(PhoneButtonBindingCatalog.IsKeyboard("Space"));
            Assert.False(PhoneButtonBindingCatalog.IsKeyboard(null));
        }

        [Fact]
        public void LoggerTailEndsWithTheLastLine()
        {
            AppLogger logger = new AppLogger();
            // A fresh GUID marker keeps lines from earlier runs in the shared log from satisfying
            // the assertions.
            string marker = Guid.NewGuid().ToString("N");
            logger.Info("first " + marker);
            logger.Error("last " + marker);

            // ReadTail(n) returns at most the last n characters, as the comparison with
            // ReadTail(10) below checks.
            string tail = logger.ReadTail(100);
            Assert.True(tail.Length <= 100);
            Assert.EndsWith("[ERROR] last " + marker + Environment.NewLine, tail);
            Assert.Contains("[INFO] first " + marker, logger.ReadTail(1000));
            Assert.Equal(tail.Substring(tail.Length - 10), logger.ReadTail(10));
        }

        [Fact]
        public void DemoArcadeFindsTheShippedPage()
        {
            string status;
            // Only the status text is checked. A null first argument must still get past the
            // lookup for the demo page.
            DemoGameLauncher.TryLaunchDemoArcade(null, out status);
            Assert.DoesNotContain("Demo missing", status);
            // The page is expected under DemoGames beside the test binaries, so it must be copied
            // to the output folder.
            Assert.Contains("<title>Demo Arcade</title>", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoGames", "index.html")));
        }

        [Fact]
        public void KeyboardTestHoldsAndReleasesKeys()
        {
            // A real WindowsInputController is used, so SendInput actually runs. SentCount counts
            // key events, not packets.
            ControllerKeyboardOutput output = new ControllerKeyboardOutput(new WindowsInputController());
            ControllerPacket pressed = new ControllerPacket();
            pressed.Buttons.A = true;

            output.Apply(pressed);
            Assert.Equal("Keyboard Test: A/Z", output.Status);
            Assert.Equal(1, output.SentCount);
            Assert.True(output.HasHeldKeys);

            // A neutral packet releases the one held key, which is the second event.
            output.Apply(new ControllerPacket());
            Assert.Equal("Keyboard Test: neutral", output.Status);
            Assert.Equal(2, output.SentCount);
            Assert.False(output.HasHeldKeys);
        }

        [Fact]
        public void KeyboardTestSendsOnlyChangesAndReleasesAll()
        {
            ControllerKeyboardOutput output = new ControllerKeyboardOutput(new WindowsInputController());
            ControllerPacket packet = new ControllerPacket();
            packet.Buttons.Start = true;
            // Start, Ly at 0.5 and Lt at 0.6 each hold one key, so three key-downs are sent.
            packet.Axes.Ly = 0.5;
            packet.Axes.Lt = 0.6;

            output.Apply(packet);
            // The same packet again changes nothing, so SentCount stays at 3.
            output.Apply(packet);
            Assert.Equal("Keyboard Test: B/X, Start/Enter, Up", output.Status);
            Assert.Equal(3, output.SentCount);
            Assert.Equal(0, output.LastError);

            // ReleaseAll sends one key-up per held key, 3 more for 6 in total.
            output.ReleaseAll("stop");
            Assert.Equal("Keyboard Test: released (stop)", output.Status);
            Assert.Equal(6, output.SentCount);
            Assert.False(output.HasHeldKeys);
            // With nothing held, a second ReleaseAll reports idle instead of released.
            output.ReleaseAll("again");
            Assert.Equal("Keyboard Test: idle (again)", output.Status);
        }
    }
}
