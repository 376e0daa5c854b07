/*
 * Holds a point-in-time view of a controller bridge: its listener address, pairing and
 * phone-session status, traffic counters, and the most recent packet with its decoded buttons,
 * axes and motion; Empty builds the starting instance.
 */
using System.Collections.Generic;

namespace JalneTor.LightgunMouse.Core
{
    public sealed class ControllerBridgeSnapshot
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public bool Listening { get; set; }
        public int ConnectionCount { get; set; }
        public int TotalConnections { get; set; }
        public string SessionId { get; set; }
        public string PairToken { get; set; }
        public bool PairingStarted { get; set; }
        public bool ControllerReady { get; set; }
        public bool PhoneConnected { get; set; }
        public string PhoneId { get; set; }
        public string Profile { get; set; }
        public int PacketCount { get; set; }
        public int PacketsPerSecond { get; set; }
        public int RejectedCount { get; set; }
        public int HandshakeProbeCount { get; set; }
        public int SessionSwitchCount { get; set; }
        public string LastError { get; set; }
        public string LastMessageType { get; set; }
        /// <summary>
        /// Nullable so it can stay unset; Empty leaves it null instead of reporting an age of zero.
        /// </summary>
        public double? LastPacketAgeMilliseconds { get; set; }
        public ControllerButtons LatestButtons { get; set; }
        public ControllerAxes LatestAxes { get; set; }
        public ControllerMotion LatestMotion { get; set; }
        public long? LatestSeq { get; set; }
        public double? LatestSentAt { get; set; }
        public ControllerPacket LatestPacket { get; set; }
        public IReadOnlyList<string> Events { get; set; }

        /// <summary>
        /// Sets every string field to "" and gives buttons, axes and the event list fresh objects,
        /// so readers need no null checks on them. Motion, packet, sequence, sent time and packet
        /// age stay null, and all counters and flags stay at zero or false.
        /// </summary>
        public static ControllerBridgeSnapshot Empty(string host, int port, string path)
        {
            return new ControllerBridgeSnapshot
            {
                Host = host,
                Port = port,
                Path = path,
                SessionId = "",
                PairToken = "",
                PhoneId = "",
                Profile = "",
                LastError = "",
                LastMessageType = "",
                LatestButtons = new ControllerButtons(),
                LatestAxes = new ControllerAxes(),
                Events = new List<string>()
            };
        }
    }
}
