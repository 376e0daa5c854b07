/*
 * Runs each review program's static Main against a generated background picture and checks the PNG
 * frames it writes. RunReview creates a 200 × 100 picture filled with Back and picks a fresh
 * folder path, then invokes Main with those two paths. It hands the check a function that opens a
 * saved frame by name, and deletes both the picture and the folder afterwards, even if the check
 * fails. The tests compare pixels with Back to see where the program drew.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Xunit;

namespace JalneTor.LightgunMouse.Tests
{
    public class ReviewProgramTests
    {
        /// <summary>
        /// Fill colour of the background picture; the checks treat any pixel of another colour as
        /// drawn content.
        /// </summary>
        private static readonly Color Back = Color.FromArgb(255, 20, 40, 90);

        // Runs a review program's own Main as a user does: a background image and a fresh output folder.
        private static void RunReview(string program, Action<Func<string, Bitmap>> check)
        {
            string folder = Path.Combine(Path.GetTempPath(), "review-" + Guid.NewGuid().ToString("N"));
            string source = folder + "-background.png";
            using (Bitmap background = new Bitmap(200, 100))
            {
                using (Graphics graphics = Graphics.FromImage(background))
                {
                    graphics.Clear(Back);
                }
                background.Save(source, ImageFormat.Png);
            }
            try
            {
                // The type is found by name in an assembly of the same name, and its non-public
                // static Main receives the background path and output folder as its argument
                // array.
                Type.GetType(program + ", " + program, true).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { source, folder } });
                // A Bitmap loaded from a file keeps that file locked until disposed, so the check
                // must dispose each one before the finally block removes the folder.
                check(name => new Bitmap(Path.Combine(folder, name)));
            }
            finally
            {
                File.Delete(source);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Counts pixels differing from Back in the 19 × 19 square centred on the aim point. The
        /// square must lie inside the frame, since GetPixel throws outside it; for aim 0.9, 0.9 on
        /// 200 × 100 it spans x 171 to 189 and y 81 to 99.
        /// </summary>
        private static int ChangedPixels(Bitmap frame, double aimX, double aimY)
        {
            int changed = 0;
            int left = (int)(aimX * frame.Width) - 9;
            int top = (int)(aimY * frame.Height) - 9;
            for (int x = left; x <= left + 18; x++)
            {
                for (int y = top; y <= top + 18; y++)
                {
                    if (frame.GetPixel(x, y).ToArgb() != Back.ToArgb()) changed++;
                }
            }
            return changed;
        }

        [Fact]
        public void TheatricalReviewSavesTheIdleAndFlashFrames()
        {
            RunReview("TheatricalReview", open =>
            {
                using (Bitmap idle = open("native-idle.png"))
                using (Bitmap flash = open("native-flash.png"))
                {
                    Assert.Equal(new Size(200, 100), idle.Size);
                    Assert.Equal(new Size(200, 100), flash.Size);
                    // The pixel at 132, 42 must change between idle and flash, while 20, 80 stays
                    // background in both.
                    Assert.NotEqual(idle.GetPixel(132, 42).ToArgb(), flash.GetPixel(132, 42).ToArgb());
                    Assert.Equal(Back.ToArgb(), idle.GetPixel(20, 80).ToArgb());
                    Assert.Equal(Back.ToArgb(), flash.GetPixel(20, 80).ToArgb());
                }
            });
        }

        [Fact]
        public void ThumbGripReviewSavesEachPoseAtItsAim()
        {
            // Four corners, then the centre, as fractions of width and height.
            double[,] points = { { 0.10, 0.10 }, { 0.90, 0.10 }, { 0.10, 0.90 }, { 0.90, 0.90 }, { 0.50, 0.50 } };
            RunReview("ThumbGripReview", open =>
            {
                for (int i = 0; i < 5; i++)
                {
                    using (Bitmap pose = open("pose-" + i + ".png"))
                    {
                        Assert.True(ChangedPixels(pose, points[i, 0], points[i, 1]) > 20, "pose " + i);
                        // Each pose must leave the next corner untouched. For pose 3 that is
                        // corner 0 and for the centre pose it is corner 1, so the centre point is
                        // never checked as empty.
                        Assert.Equal(0, ChangedPixels(pose, points[(i + 1) % 4, 0], points[(i + 1) % 4, 1]));
                    }
                }
            });
        }
    }
}
