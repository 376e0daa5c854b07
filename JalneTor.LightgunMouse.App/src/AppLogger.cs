/*
 * Appends timestamped lines, each tagged with a level, to a per-day log file in the storage root's
 * logs folder, and reads back the end of that file for display. The day in the file name is fixed
 * when the logger is built, so one instance keeps writing to that file past midnight. Writes
 * swallow every failure, while reading returns a failure as the text.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace JalneTor.LightgunMouse.App
{
    public sealed class AppLogger
    {
        public string LogDirectory { get; private set; }
        public string CurrentLogPath { get; private set; }

        public AppLogger()
        {
            // Reading StorageRoot runs a write test and may switch to the fallback folder; an
            // exception from creating that fallback reaches the caller here.
            LogDirectory = Path.Combine(AppSettings.StorageRoot, "logs");
            Directory.CreateDirectory(LogDirectory);
            CurrentLogPath = Path.Combine(LogDirectory, "app-" + DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public string ReadTail(int maxCharacters)
        {
            try
            {
                if (!File.Exists(CurrentLogPath))
                {
                    return "";
                }

                string text = File.ReadAllText(CurrentLogPath);
                if (text.Length <= maxCharacters)
                {
                    return text;
                }

                // Example: a 10-character file with maxCharacters 4 returns characters 6 to 9. The
                // whole file is read first, so cost grows with the day's log.
                return text.Substring(text.Length - maxCharacters);
            }
            catch (Exception ex)
            {
                return "Could not read log: " + ex.Message;
            }
        }

        public void OpenLogFolder()
        {
            Directory.CreateDirectory(LogDirectory);
            // Not guarded: a shell failure here reaches the caller.
            Process.Start(new ProcessStartInfo
            {
                FileName = LogDirectory,
                UseShellExecute = true
            });
        }

        private void Write(string level, string message)
        {
            try
            {
                Directory.CreateDirectory(LogDirectory);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine;
                File.AppendAllText(CurrentLogPath, line);
            }
            catch
            {
            }
        }
    }
}
