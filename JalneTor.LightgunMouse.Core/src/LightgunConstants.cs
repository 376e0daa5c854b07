namespace JalneTor.LightgunMouse.Core
{
    public static class LightgunConstants
    {
        public const string BridgeHost = "127.0.0.1";
        public const int BridgePort = 8766;
        public const string BridgePath = "/phone-bridge";

        public const int ControllerBridgePort = 8768;
        public const string ControllerBridgePath = "/controller-bridge";

        public const double PhoneStaleMilliseconds = 250.0;
        public const double PhoneLostMilliseconds = 1000.0;
        /// <summary>
        /// PhoneAimMapper divides the yaw and pitch offsets by these values. At sensitivity 1,
        /// turning the phone 50 degrees sideways moves the aim one full screen width, and 35
        /// degrees of pitch moves it one full height.
        /// </summary>
        public const double PhoneDegreesPerScreenX = 50.0;
        public const double PhoneDegreesPerScreenY = 35.0;

        public const string PairBaseUrl = "https://arcade.jalnetor.ca/lightgun";
        public const string ControllerPairBaseUrl = "https://arcade.jalnetor.ca/ctl";
        public const string WebArcadeDemoUrl = "https://arcade.jalnetor.ca/demo";
        public const string LocalDemoRelativePath = "DemoGames\\index.html";

        public static string BridgeUrl
        {
            get { return "ws://" + BridgeHost + ":" + BridgePort + BridgePath; }
        }

        public static string PairPageUrl
        {
            // The query string is a fixed literal, not built from the constants above, so changing
            // BridgeHost, BridgePort or BridgePath leaves it unchanged.
            get { return PairBaseUrl + "/pair?bridgeUrl=ws%3A%2F%2F127.0.0.1%3A8766%2Fphone-bridge&phoneUrlBase=https%3A%2F%2Farcade.jalnetor.ca%2Flightgun%2Fphone"; }
        }

        public static string ControllerBridgeUrl
        {
            get { return "ws://" + BridgeHost + ":" + ControllerBridgePort + ControllerBridgePath; }
        }

        public static string ControllerPairPageUrl
        {
            // This query string is also a fixed literal, independent of ControllerBridgePort and
            // ControllerBridgePath.
            get { return ControllerPairBaseUrl + "/pair?bridgeUrl=ws%3A%2F%2F127.0.0.1%3A8768%2Fcontroller-bridge"; }
        }
    }
}
