using System;
using System.Globalization;
using JalneTor.LightgunMouse.Core;

/// <summary>
/// Reads bridge messages from standard input, one JSON object a line, and prints what the Core
/// library makes of each: aim, relative mouse and cursor step for a phone-gyro message, the Xbox
/// 360 report for a controller message, or the parser's reason for a rejected line.
/// </summary>
internal static class BridgeExample
{
    private static void Main()
    {
        PhoneAimMapper aim = new PhoneAimMapper();
        PhoneRelativeMouseMapper mouse = new PhoneRelativeMouseMapper();
        PhoneAimTargetDelivery cursor = new PhoneAimTargetDelivery();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;

            BridgeMessage phone;
            ControllerBridgeMessage controller;
            string phoneReason;
            string controllerReason;
            if (PhoneGyroParser.TryParseBridgeMessage(line, out phone, out phoneReason))
            {
                PhoneGyroPacket packet = phone.Packet;
                if (packet != null && packet.Buttons.Recenter)
                {
                    aim.SetCenter(packet.Orientation);
                }

                PhoneAimResult target = aim.Map(packet);
                PhoneRelativeMouseResult step = mouse.Map(packet);
                if (!target.HasAim)
                {
                    Console.WriteLine("phone " + phone.Type + ": no aim");
                    continue;
                }

                int dx, dy;
                cursor.SetProjectedTarget(target.MonitorU, target.MonitorV, 1919, 1079);
                if (cursor.TryGetNextStep(80, 80, out dx, out dy))
                {
                    cursor.CommitStep(dx, dy);
                }

                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "phone aim U={0:F3} V={1:F3} offscreen={2} | mouse dx={3} dy={4} | cursor step {5},{6} to {7},{8} of target {9},{10}",
                    target.MonitorU, target.MonitorV, target.IsOffscreen, step.Dx, step.Dy,
                    dx, dy, cursor.LastSentX, cursor.LastSentY, cursor.TargetX, cursor.TargetY));
            }
            else if (ControllerPacketParser.TryParseBridgeMessage(line, out controller, out controllerReason))
            {
                Xbox360Report report = ControllerMapper.ToXbox360Report(controller.Packet);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "controller {0} buttons=0x{1:X4} left={2},{3} right={4},{5} triggers={6},{7}",
                    controller.Type, report.Buttons, report.LeftThumbX, report.LeftThumbY,
                    report.RightThumbX, report.RightThumbY, report.LeftTrigger, report.RightTrigger));
            }
            else
            {
                // Both parsers check the version before the source, so they differ only once the
                // source is known: the phone parser's reason stands unless it is the source.
                Console.WriteLine("rejected: " + (phoneReason.StartsWith("bad source", StringComparison.Ordinal) ? controllerReason : phoneReason));
            }
        }
    }
}
