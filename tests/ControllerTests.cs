/*
 * Tests for the controller side of the bridge. The parser checks headers and reads buttons, axes
 * and motion, clamping them into range. ControllerMapper then applies deadzones and the d-pad
 * assist in FromPacket and scales the result into an Xbox 360 report.
 */
using JalneTor.LightgunMouse.Core;
using Xunit;

namespace JalneTor.LightgunMouse.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// A valid version and source, left open so each test appends a type and its fields.
        /// </summary>
        private const string Head = "{\"schemaVersion\":1,\"source\":\"jalnetor-controller\",";

        private static ControllerBridgeMessage Parse(string json)
        {
            ControllerBridgeMessage message;
            string reason;
            // The parser's reason becomes the assertion message, so a failure shows why parsing
            // was rejected.
            Assert.True(ControllerPacketParser.TryParseBridgeMessage(json, out message, out reason), reason);
            return message;
        }

        [Fact]
        public void ParsesAControllerInputMessage()
        {
            // A numeric 1 counts as pressed, but the string "yes" does not.
            ControllerBridgeMessage message = Parse(Head + "\"type\":\"controllerInput\",\"profile\":\"retro\",\"seq\":5,"
                + "\"buttons\":{\"a\":true,\"dpadUp\":1,\"b\":\"yes\"},\"axes\":{\"lx\":-0.5,\"rt\":0.25}}");

            ControllerPacket packet = message.Packet;
            Assert.Equal("retro", packet.Profile);
            Assert.Equal(5L, packet.Seq);
            Assert.True(packet.Buttons.A);
            Assert.True(packet.Buttons.DpadUp);
            Assert.False(packet.Buttons.B);
            Assert.Equal(-0.5, packet.Axes.Lx);
            Assert.Equal(0.25, packet.Axes.Rt);
            // Without a motion object the packet's Motion stays null.
            Assert.Null(packet.Motion);
        }

        [Theory]
        [InlineData("{oops", "invalid JSON: ")]
        [InlineData("42", "message is not an object")]
        [InlineData("{\"schemaVersion\":\"x\",\"source\":\"jalnetor-controller\",\"type\":\"controllerInput\"}", "bad schemaVersion: 0")]
        [InlineData("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\"controllerInput\"}", "bad source: phone-gyro")]
        [InlineData("{\"schemaVersion\":1,\"source\":\"jalnetor-controller\"}", "missing type")]
        public void RejectsWithAReason(string json, string reason)
        {
            ControllerBridgeMessage message;
            string actual;
            Assert.False(ControllerPacketParser.TryParseBridgeMessage(json, out message, out actual));
            Assert.Null(message);
            // StartsWith is used because the invalid-JSON reason continues with the JSON reader's
            // own message.
            Assert.StartsWith(reason, actual);
        }

        [Fact]
        public void OtherTypesGetNoPacket()
        {
            // Other types still parse and keep header fields such as phoneId, but carry no packet.
            ControllerBridgeMessage message = Parse(Head + "\"type\":\"hello\",\"phoneId\":\"p\"}");
            Assert.Equal("p", message.PhoneId);
            Assert.Null(message.Packet);
        }

        [Fact]
        public void ClampsAxesAndMotion()
        {
            // The nested packet's seq of 2 wins over the outer 1.
            ControllerPacket packet = Parse(Head + "\"type\":\"controllerInput\",\"seq\":1,\"packet\":{\"seq\":2,"
                + "\"axes\":{\"lx\":2,\"ly\":-3,\"lt\":-0.5,\"rt\":1.5,\"rx\":\"bad\"},\"motion\":{\"aimX\":5,\"aimY\":-5,\"interval\":-2,\"yaw\":400}}}").Packet;

            Assert.Equal(2L, packet.Seq);
            // Sticks clamp to -1..1, triggers to 0..1, and a non-number becomes 0. Motion aim
            // clamps to -1..1, a negative interval becomes 0, and a yaw of 400 is left unclamped.
            Assert.Equal(1.0, packet.Axes.Lx);
            Assert.Equal(-1.0, packet.Axes.Ly);
            Assert.Equal(0.0, packet.Axes.Lt);
            Assert.Equal(1.0, packet.Axes.Rt);
            Assert.Equal(0.0, packet.Axes.Rx);
            Assert.Equal(1.0, packet.Motion.AimX);
            Assert.Equal(-1.0, packet.Motion.AimY);
            Assert.Equal(0.0, packet.Motion.Interval);
            Assert.Equal(400.0, packet.Motion.Yaw);
        }

        [Fact]
        public void MapsAPacketToAnXbox360Report()
        {
            ControllerPacket packet = new ControllerPacket();
            packet.Buttons.A = true;
            packet.Buttons.Start = true;
            packet.Buttons.Lb = true;
            packet.Axes.Rx = 0.5;
            packet.Axes.Ry = -1.0;
            packet.Axes.Lt = 1.0;

            Xbox360Report report = ControllerMapper.ToXbox360Report(packet);

            Assert.Equal(Xbox360Report.ButtonA | Xbox360Report.ButtonStart | Xbox360Report.ButtonLeftShoulder, report.Buttons);
            // Rx 0.5 gives 16384. Ry -1.0 gives short.MinValue, -32768.
            Assert.Equal(16384, report.RightThumbX);
            Assert.Equal(short.MinValue, report.RightThumbY);
            // A full trigger gives 255, and an untouched one gives 0.
            Assert.Equal(255, report.LeftTrigger);
            Assert.Equal(0, report.RightTrigger);
        }

        [Fact]
        public void SetsEveryButtonBitButTheUnusedOne()
        {
            ControllerPacket packet = new ControllerPacket();
            packet.Buttons = new ControllerButtons
            {
                DpadUp = true, DpadDown = true, DpadLeft = true, DpadRight = true, A = true, B = true, X = true, Y = true,
                Lb = true, Rb = true, Back = true, Start = true, Guide = true, LsClick = true, RsClick = true
            };

            // 0xF7FF has every bit but 0x0800 set, so fifteen buttons light fifteen bits.
            Assert.Equal(0xF7FF, ControllerMapper.ToXbox360Report(packet).Buttons);
            // The casts pick each overload. A null state or packet both give a neutral report.
            Assert.True(ControllerMapper.ToXbox360Report((ControllerState)null).IsNeutral);
            Assert.True(ControllerMapper.ToXbox360Report((ControllerPacket)null).IsNeutral);
        }

        [Fact]
        public void AppliesDeadzonesAndScaling()
        {
            ControllerPacket packet = new ControllerPacket();
            packet.Axes.Lx = 0.05;
            packet.Axes.Ly = 1.7;
            packet.Axes.Rx = -0.08;
            packet.Axes.Lt = 0.02;
            packet.Axes.Rt = 0.5;

            // FromPacket returns a new state. Lx 0.05, Rx -0.08 and Lt 0.02 fall inside their
            // deadzones and become 0, Ly 1.7 clamps to 1, and the packet is left unchanged.
            ControllerState state = ControllerMapper.FromPacket(packet);
            Assert.Equal(0.0, state.Axes.Lx);
            Assert.Equal(1.0, state.Axes.Ly);
            Assert.Equal(0.0, state.Axes.Rx);
            Assert.Equal(0.0, state.Axes.Lt);
            Assert.Equal(0.05, packet.Axes.Lx);

            Xbox360Report report = ControllerMapper.ToXbox360Report(state);
            // A full stick gives 32767. Rt 0.5 gives 128, and ScaleStick(-3) clamps to -32768.
            Assert.Equal(short.MaxValue, report.LeftThumbY);
            Assert.Equal(128, report.RightTrigger);
            Assert.Equal(-16384, ControllerMapper.ScaleStick(-0.5));
            Assert.Equal(short.MinValue, ControllerMapper.ScaleStick(-3));
            Assert.Equal(0, ControllerMapper.ScaleTrigger(-1));
        }

        [Fact]
        public void DpadDrivesAnIdleLeftStickOnly()
        {
            ControllerPacket packet = new ControllerPacket();
            packet.Buttons.DpadLeft = true;
            packet.Buttons.DpadUp = true;
            packet.Buttons.DpadDown = true;

            // Left alone drives Lx to -1, while Up and Down together cancel to Ly 0. The packet's
            // own buttons and axes are not touched.
            ControllerState state = ControllerMapper.FromPacket(packet);
            Assert.Equal(-1.0, state.Axes.Lx);
            Assert.Equal(0.0, state.Axes.Ly);
            Assert.False(packet.Buttons.DpadRight);
            Assert.Equal(0.0, packet.Axes.Lx);

            // A stick outside the deadzone is real input and overrides the d-pad.
            packet.Axes.Lx = 0.5;
            Assert.Equal(0.5, ControllerMapper.FromPacket(packet).Axes.Lx);

            // Inside the deadzone the stick counts as idle.
            packet.Axes.Lx = 0.05;
            Assert.Equal(-1.0, ControllerMapper.FromPacket(packet).Axes.Lx);

            ControllerMappingSettings off = new ControllerMappingSettings { DpadToLeftStickAssist = false };
            // With the assist off, the 0.05 input falls back inside the deadzone and gives 0.
            Assert.Equal(0.0, ControllerMapper.FromPacket(packet, off).Axes.Lx);
        }
    }
}
