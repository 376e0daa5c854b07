/*
 * Renders one source image at five aim positions through the web renderer and saves each frame as
 * a PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using JalneTor.LightgunMouse.App;

internal static class ThumbGripReview
{
    private static void Main(string[] args)
    {
        // args[0] is the source image and args[1] the output folder, created first so every Save
        // has a directory.
        Directory.CreateDirectory(args[1]);
        using (Bitmap source = new Bitmap(args[0]))
        using (TheatricalWebRenderer renderer = new TheatricalWebRenderer())
        {
            renderer.WaitUntilReady(CancellationToken.None);
            // Normalized aim coordinates: four corners, then the centre.
            double[,] points = { { 0.10, 0.10 }, { 0.90, 0.10 }, { 0.10, 0.90 }, { 0.90, 0.90 }, { 0.50, 0.50 } };
            for (int i = 0; i < points.GetLength(0); i++)
            {
                RecorderTelemetry t = new RecorderTelemetry();
                t.HasAim = true;
                t.AimX = points[i, 0];
                t.AimY = points[i, 1];
                // Only the centre pose (index 4) fires and passes 1.0 as Render's third argument;
                // the fourth is i*33, so 0 to 132.
                t.Fire = i == 4;
                using (Bitmap target = renderer.Render(source, t, i == 4 ? 1.0 : 0.0, i * 33, CancellationToken.None))
                    target.Save(Path.Combine(args[1], "pose-" + i + ".png"), ImageFormat.Png);
            }
        }
        Console.WriteLine("Five native aim-pose renders saved.");
    }
}
