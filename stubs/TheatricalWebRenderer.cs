// Stand-in for the app's theatrical web renderer, which draws its frames in a browser engine
// (WebView2) that Linux lacks. This one draws the same frame with System.Drawing: the background,
// the reticle at the aim and, when firing, a muzzle flash there. It is compiled into the App.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace JalneTor.LightgunMouse.App
{
    public sealed class TheatricalWebRenderer : IDisposable
    {
        private static readonly Color ReticleColor = Color.FromArgb(255, 49, 95);
        private static readonly Color FlashColor = Color.FromArgb(255, 244, 200);

        /// <summary>
        /// Drawing needs no engine to start, so this returns at once unless cancelled.
        /// </summary>
        public void WaitUntilReady(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Returns a new frame the size of the background, which is left unchanged. Flash is the
        /// muzzle flash's strength, 0 none to 1 full; the frame time is not needed here.
        /// </summary>
        public Bitmap Render(Bitmap background, RecorderTelemetry telemetry, double flash, double timeMilliseconds, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Bitmap frame = new Bitmap(background.Width, background.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(frame))
            {
                graphics.DrawImage(background, new Rectangle(0, 0, frame.Width, frame.Height));
                if (telemetry == null || !telemetry.HasAim)
                {
                    return frame;
                }

                float x = (float)(telemetry.AimX * frame.Width);
                float y = (float)(telemetry.AimY * frame.Height);
                float radius = Math.Max(6f, Math.Min(frame.Width, frame.Height) * 0.03f);
                if (telemetry.Fire && flash > 0)
                {
                    float flashRadius = radius * 1.6f;
                    int alpha = (int)Math.Round(255 * Math.Min(1.0, flash));
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, FlashColor)))
                    {
                        graphics.FillEllipse(brush, x - flashRadius, y - flashRadius, flashRadius * 2f, flashRadius * 2f);
                    }
                }

                // The reticle is drawn over the flash and leaves its centre open, so both show.
                using (Pen pen = new Pen(ReticleColor, Math.Max(2f, radius / 6f)))
                {
                    graphics.DrawEllipse(pen, x - radius, y - radius, radius * 2f, radius * 2f);
                    graphics.DrawLine(pen, x - radius * 1.5f, y, x - radius * 0.5f, y);
                    graphics.DrawLine(pen, x + radius * 0.5f, y, x + radius * 1.5f, y);
                    graphics.DrawLine(pen, x, y - radius * 1.5f, x, y - radius * 0.5f);
                    graphics.DrawLine(pen, x, y + radius * 0.5f, x, y + radius * 1.5f);
                }
            }
            return frame;
        }

        public void Dispose()
        {
        }
    }
}
