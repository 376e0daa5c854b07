/*
 * Renders frames from one background image with a web renderer, saves an aimed idle frame and a
 * firing frame as PNGs into the output folder, then times fifteen more renders and prints their
 * mean.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using JalneTor.LightgunMouse.App;

static class TheatricalReview
{
    static void Main(string[] args)
    {
        // Both arguments are required; with fewer than two, indexing throws before anything is
        // created.
        string source = args[0];
        string output = args[1];
        Directory.CreateDirectory(output);
        using (Bitmap background = new Bitmap(source))
        {
            using (TheatricalWebRenderer web = new TheatricalWebRenderer())
            {
                // Rendering starts only after the renderer reports ready.
                web.WaitUntilReady(CancellationToken.None);
                using (Bitmap f = web.Render(background, new RecorderTelemetry { HasAim = true, AimX = .66, AimY = .42 }, 0, 2200, CancellationToken.None))
                    f.Save(Path.Combine(output, "native-idle.png"), ImageFormat.Png);
                using (Bitmap f = web.Render(background, new RecorderTelemetry { HasAim = true, AimX = .66, AimY = .42, Fire = true }, 1, 2400, CancellationToken.None))
                    f.Save(Path.Combine(output, "native-flash.png"), ImageFormat.Png);
                var timings = new double[15];
                for (int i = 0; i < 15; i++)
                {
                    var sw = Stopwatch.StartNew();
                    // AimX sweeps .5 + .22·sin(i·.21), so i=7 gives about .72; Fire is set only
                    // for i=0 and i=8.
                    using (var f = web.Render(background, new RecorderTelemetry { HasAim = true, AimX = .5 + .22 * Math.Sin(i * .21), AimY = .5, Fire = i % 8 == 0 }, i % 8 == 0 ? .7 : 0, 3000 + i * 33, CancellationToken.None))
                    {
                    }
                    // Read after the using block, so each timing covers rendering and disposing
                    // the frame.
                    timings[i] = sw.Elapsed.TotalMilliseconds;
                }
                Console.WriteLine("Native review saved; mean warm frame: " + ((timings[0] + timings[1] + timings[2] + timings[3] + timings[4] + timings[5] + timings[6] + timings[7] + timings[8] + timings[9] + timings[10] + timings[11] + timings[12] + timings[13] + timings[14]) / 15.0).ToString("F1") + " ms.");
            }
        }
    }
}
