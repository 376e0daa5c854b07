/*
 * Opens the bundled demo page DemoGames/index.html from the application folder. It prefers an
 * installed Edge or Chrome in full-screen app mode and otherwise hands the file to the shell's
 * default handler. It reports the outcome through the status out value and returns false on a
 * missing file or any launch exception, logging those failures when a logger is given; success is
 * not logged.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace JalneTor.LightgunMouse.App
{
    public static class DemoGameLauncher
    {
        public static bool TryLaunchDemoArcade(AppLogger logger, out string status)
        {
            string demoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DemoGames", "index.html");
            if (!File.Exists(demoPath))
            {
                status = "Demo missing: " + demoPath;
                if (logger != null)
                {
                    logger.Error(status);
                }
                return false;
            }

            // The browser's --app switch is given this file URI, not the file path.
            string uri = new Uri(demoPath).AbsoluteUri;
            try
            {
                string browser = FindPreferredBrowser();
                if (!string.IsNullOrWhiteSpace(browser))
                {
                    // Started directly rather than through the shell, so the browser path and
                    // arguments go to the new process as they are.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = browser,
                        Arguments = "--app=\"" + uri + "\" --start-fullscreen",
                        UseShellExecute = false
                    });
                    status = "Demo Arcade opened in browser app mode";
                    return true;
                }

                // No listed browser exists, so the shell opens the file with its registered
                // program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = demoPath,
                    UseShellExecute = true
                });
                status = "Demo Arcade opened";
                return true;
            }
            catch (Exception ex)
            {
                status = "Demo launch failed: " + ex.Message;
                if (logger != null)
                {
                    logger.Error(status);
                }
                return false;
            }
        }

        private static string FindPreferredBrowser()
        {
            // Checked in this order, and the first file that exists wins: Edge under both program
            // folders, then Chrome under both.
            string[] candidates = new string[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft", "Edge", "Application", "msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft", "Edge", "Application", "msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Google", "Chrome", "Application", "chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Google", "Chrome", "Application", "chrome.exe")
            };

            foreach (string candidate in candidates)
            {
                if (!string.IsNullOrWhiteSpace(candidate) && File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }
    }
}
