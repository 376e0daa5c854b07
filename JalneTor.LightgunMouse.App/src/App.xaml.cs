/*
 * Records the startup arguments and any unhandled exception in a timestamped startup log under the
 * roaming application data folder. It writes there through a fixed path and uses no settings code.
 * Any write failure is swallowed, so logging cannot stop startup.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace JalneTor.LightgunMouse.App
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            EarlyLog("OnStartup " + string.Join(" ", e.Args ?? new string[0]));
            // The handler only logs and leaves Handled unset, so WPF's default handling of the
            // exception still follows.
            DispatcherUnhandledException += delegate(object sender, DispatcherUnhandledExceptionEventArgs args)
            {
                EarlyLog("DispatcherUnhandledException: " + args.Exception);
            };
            AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs args)
            {
                EarlyLog("UnhandledException: " + args.ExceptionObject);
            };
            base.OnStartup(e);
        }

        private static void EarlyLog(string message)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalneTor", "LightgunMouse", "logs");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "startup.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
