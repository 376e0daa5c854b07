/*
 * Tests for PhoneGyroParser. They cover the flat, nested and compact "lg" message forms, rejection
 * reasons, and the precedence rules that decide Start, Enter and Action2 when several keys name
 * the same button.
 */
using JalneTor.LightgunMouse.Core;
using Xunit;

namespace JalneTor.LightgunMouse.Tests
{
    public class PhoneGyroParserTests
    {
        private static BridgeMessage Parse(string json)
        {
            BridgeMessage message;
            string reason;
            Assert.True(PhoneGyroParser.TryParseBridgeMessage(json, out message, out reason), reason);
            // On success the reason is an empty string, not null.
            Assert.Equal("", reason);
            return message;
        }

        [Fact]
        public void ParsesAFlatPhoneGyroMessage()
        {
            BridgeMessage message = Parse("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\"phoneGyro\",\"sessionId\":\"s1\",\"seq\":7,"
                + "\"orientation\":{\"alpha\":10.5,\"beta\":-3,\"gamma\":2,\"absolute\":true},\"buttons\":{\"trigger\":true}}");

            Assert.True(message.IsPhoneGyro);
            PhoneGyroPacket packet = message.Packet;
            Assert.Equal("s1", packet.SessionId);
            // A missing string field comes back empty, while a missing number such as sentAt stays
            // null.
            Assert.Equal("", packet.PairToken);
            Assert.Equal(7L, packet.Seq);
            Assert.Null(packet.SentAt);
            Assert.Equal(10.5, packet.Orientation.Alpha);
            Assert.Equal(-3.0, packet.Orientation.Beta);
            Assert.True(packet.Orientation.Absolute.Value);
            Assert.True(packet.Orientation.HasAimValues);
            Assert.True(packet.Buttons.Trigger);
            Assert.False(packet.Buttons.Start);
        }

        [Fact]
        public void ReadsTheNestedAndCompactForms()
        {
            // Type, phoneId and seq are read from the nested packet, so its seq of 3 beats the
            // outer 99. The outer recenter still reaches the buttons.
            BridgeMessage nested = Parse("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"packet\":{\"type\":\"phoneGyro\",\"phoneId\":\"p2\",\"seq\":3,"
                + "\"orientation\":{\"alpha\":1,\"beta\":2}},\"seq\":99,\"recenter\":true}");
            Assert.Equal("phoneGyro", nested.Type);
            Assert.Equal("p2", nested.Packet.PhoneId);
            Assert.Equal(3L, nested.Packet.Seq);
            Assert.True(nested.Packet.Buttons.Recenter);

            // "lg" replaces orientation and buttons whole.
            BridgeMessage compact = Parse("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\"phoneGyro\",\"packet\":{"
                + "\"lg\":{\"a\":350,\"b\":4,\"trg\":1,\"rec\":true,\"ent\":\"true\",\"a2\":0},\"orientation\":{\"alpha\":1,\"beta\":1,\"gamma\":5}}}");
            PhoneGyroPacket packet = compact.Packet;
            Assert.Equal(350.0, packet.Orientation.Alpha);
            // Gamma is null because the compact form supplies no gamma and the orientation object
            // beside it is ignored.
            Assert.Null(packet.Orientation.Gamma);
            Assert.True(packet.Buttons.Trigger);
            Assert.True(packet.Buttons.Recenter);
            // The string "true" for ent counts as pressed and sets both Start and Enter. An a2 of
            // 0 makes Action2 available but not pressed.
            Assert.True(packet.Buttons.Start);
            Assert.True(packet.Buttons.Enter);
            Assert.True(packet.Buttons.Action2Available);
            Assert.False(packet.Buttons.Action2);
        }

        [Theory]
        [InlineData("{not json", "invalid JSON: ")]
        [InlineData("[1,2]", "message is not an object")]
        [InlineData("{\"source\":\"phone-gyro\",\"type\":\"phoneGyro\"}", "bad schemaVersion: 0")]
        [InlineData("{\"schemaVersion\":2,\"source\":\"phone-gyro\",\"type\":\"phoneGyro\"}", "bad schemaVersion: 2")]
        [InlineData("{\"schemaVersion\":1,\"source\":\"jalnetor-controller\",\"type\":\"phoneGyro\"}", "bad source: jalnetor-controller")]
        [InlineData("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\" \"}", "missing type")]
        public void RejectsWithAReason(string json, string reason)
        {
            BridgeMessage message;
            string actual;
            Assert.False(PhoneGyroParser.TryParseBridgeMessage(json, out message, out actual));
            Assert.Null(message);
            Assert.StartsWith(reason, actual);
        }

        [Fact]
        public void OnlyPhoneGyroTypeGetsAPacket()
        {
            // The type compare is case-sensitive, so this message parses but gets no packet.
            Assert.Null(Parse("{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\"PhoneGyro\"}").Packet);
        }

        [Fact]
        public void StartEnterAndAction2FollowTheirPrecedence()
        {
            const string head = "{\"schemaVersion\":1,\"source\":\"phone-gyro\",\"type\":\"phoneGyro\",";

            // An explicit start, even false, wins over enter and the outer keys.
            PhoneButtons explicitStart = Parse(head + "\"start\":true,\"buttons\":{\"start\":false,\"enter\":true}}").Packet.Buttons;
            // Enter is false as well, so it follows the explicit start rather than its own key.
            Assert.False(explicitStart.Start);
            Assert.False(explicitStart.Enter);

            // A menu value of 0 does not block enter, which then sets both Start and Enter.
            PhoneButtons enter = Parse(head + "\"buttons\":{\"menu\":0,\"enter\":1}}").Packet.Buttons;
            Assert.True(enter.Start);
            Assert.True(enter.Enter);

            // A false action2 in buttons shadows a true a2 outside; any key makes it available.
            PhoneButtons shadowed = Parse(head + "\"a2\":true,\"buttons\":{\"action2\":false}}").Packet.Buttons;
            Assert.False(shadowed.Action2);
            Assert.True(shadowed.Action2Available);

            // An action2 string of "1" outside buttons counts as pressed when buttons holds no
            // action2.
            PhoneButtons outer = Parse(head + "\"buttons\":{},\"action2\":\"1\"}").Packet.Buttons;
            Assert.True(outer.Action2);
            Assert.True(outer.Action2Available);

            // An outer enter of "yes" is not read as pressed, and with no action2 key at all
            // Action2Available stays false.
            PhoneButtons none = Parse(head + "\"enter\":\"yes\"}").Packet.Buttons;
            Assert.False(none.Start);
            Assert.False(none.Action2Available);
        }
    }
}
