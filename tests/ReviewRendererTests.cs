using System;
using System.Drawing;
using System.Threading;
using JalneTor.LightgunMouse.App;
using Xunit;

namespace JalneTor.LightgunMouse.Tests
{
    public class ReviewRendererTests
    {
        private static readonly Color Back = Color.FromArgb(255, 20, 40, 90);

        private static Bitmap Background()
        {
            Bitmap background = new Bitmap(200, 100);
            using (Graphics graphics = Graphics.FromImage(background))
            {
                graphics.Clear(Back);
            }
            return background;
        }

        private static int ChangedPixels(Bitmap frame, int left, int top, int size)
        {
            int changed = 0;
            for (int x = left; x < left + size; x++)
            {
                for (int y = top; y < top + size; y++)
                {
                    if (frame.GetPixel(x, y).ToArgb() != Back.ToArgb()) changed++;
                }
            }
            return changed;
        }

        [Fact]
        public void ThumbGripPoseDrawsTheReticleAtTheAim()
        {
            using (Bitmap background = Background())
            using (TheatricalWebRenderer renderer = new TheatricalWebRenderer())
            {
                renderer.WaitUntilReady(CancellationToken.None);
                RecorderTelemetry telemetry = new RecorderTelemetry { HasAim = true, AimX = 0.9, AimY = 0.1 };
                using (Bitmap frame = renderer.Render(background, telemetry, 0.0, 33, CancellationToken.None))
                {
                    Assert.Equal(background.Size, frame.Size);
                    Assert.True(ChangedPixels(frame, 170, 0, 21) > 20);
                    Assert.Equal(0, ChangedPixels(frame, 0, 70, 30));
                }
                Assert.Equal(0, ChangedPixels(background, 170, 0, 21));
            }
        }

        [Fact]
        public void TheatricalReviewFlashShowsOnlyWhenFiring()
        {
            using (Bitmap background = Background())
            using (TheatricalWebRenderer renderer = new TheatricalWebRenderer())
            {
                RecorderTelemetry firing = new RecorderTelemetry { HasAim = true, AimX = 0.66, AimY = 0.42, Fire = true };
                using (Bitmap idle = renderer.Render(background, firing, 0, 2200, CancellationToken.None))
                using (Bitmap flash = renderer.Render(background, firing, 1, 2400, CancellationToken.None))
                {
                    Assert.Equal(Back.ToArgb(), idle.GetPixel(132, 42).ToArgb());
                    Assert.NotEqual(Back.ToArgb(), flash.GetPixel(132, 42).ToArgb());
                }
            }
        }

        [Fact]
        public void ACancelledTokenThrows()
        {
            using (Bitmap background = Background())
            using (TheatricalWebRenderer renderer = new TheatricalWebRenderer())
            {
                CancellationToken cancelled = new CancellationToken(true);
                Assert.Throws<OperationCanceledException>(() => renderer.WaitUntilReady(cancelled));
                Assert.Throws<OperationCanceledException>(() => renderer.Render(background, new RecorderTelemetry(), 0, 0, cancelled));
            }
        }
    }
}
