/*
 * Exercises three phone-motion helpers through their public members. PhoneAimMapper turns
 * orientation angles, taken relative to a captured centre, into a normalised monitor point.
 * PhoneRelativeMouseMapper turns the change between successive samples into pixel deltas.
 * PhoneAimTargetDelivery walks a cursor toward a projected target in bounded steps. The mappers
 * keep the centre, the previous sample and the filter between calls, so the asserts depend on the
 * order in which packets are fed. DirectAim zeroes smoothing, deadzone and edge snap so the aim
 * maths can be read straight off the angles.
 */
using JalneTor.LightgunMouse.Core;
using Xunit;

namespace JalneTor.LightgunMouse.Tests
{
    public class PhoneMotionTests
    {
        /// <summary>
        /// Builds a packet with only alpha and beta set; the aim test shows that a null beta gives
        /// no aim.
        /// </summary>
        private static PhoneGyroPacket Packet(double? alpha, double? beta)
        {
            return new PhoneGyroPacket { Orientation = new PhoneOrientation { Alpha = alpha, Beta = beta } };
        }

        /// <summary>
        /// With these three set to zero, the asserts show that 10 degrees of alpha moves the aim
        /// 0.2 of the width and 7 degrees of beta moves it 0.2 of the height. Every expected value
        /// below follows from these two rates.
        /// </summary>
        private static PhoneAimMapper DirectAim()
        {
            PhoneAimMapper mapper = new PhoneAimMapper();
            mapper.Settings.Smoothing = 0;
            mapper.Settings.Deadzone = 0;
            mapper.Settings.EdgeSnap = 0;
            return mapper;
        }

        [Fact]
        public void AimStartsAtTheCentreThenFollowsTheTurn()
        {
            PhoneAimMapper mapper = new PhoneAimMapper();
            // The first usable packet becomes the centre, so it maps to the middle whatever its
            // angles.
            PhoneAimResult first = mapper.Map(Packet(30, 10));
            Assert.True(first.HasAim);
            Assert.Equal(0.5, first.MonitorU, 9);
            Assert.Equal(0.5, first.MonitorV, 9);
            Assert.Equal(30.0, mapper.CenterAlpha);

            // 10 degrees left is a fifth of the width to the right; smoothing keeps 0.2 of 0.5.
            PhoneAimResult second = mapper.Map(Packet(20, 10));
            Assert.Equal(0.7, second.RawU, 9);
            Assert.Equal(0.66, second.MonitorU, 9);
            // DeltaX is the signed turn from the centre, 20 - 30; a lower alpha moves the aim
            // right.
            Assert.Equal(-10.0, second.DeltaX, 9);

            // A missing beta or a missing packet gives no aim rather than keeping the last point.
            Assert.False(mapper.Map(Packet(20, null)).HasAim);
            Assert.False(mapper.Map(null).HasAim);
        }

        [Fact]
        public void SetCenterNeedsBothAnglesAndResetCenterRecentres()
        {
            PhoneAimMapper mapper = DirectAim();
            Assert.True(mapper.SetCenter(new PhoneOrientation { Alpha = 10, Beta = 0 }));
            // A centre needs both angles; the refused call leaves the earlier centre of 10 in
            // place.
            Assert.False(mapper.SetCenter(new PhoneOrientation { Alpha = 90 }));
            Assert.Equal(10.0, mapper.CenterAlpha);
            // Alpha 20 against centre 10 is +10 degrees, so U = 0.5 - 0.2 = 0.3.
            Assert.Equal(0.3, mapper.Map(Packet(20, 0)).MonitorU, 9);

            mapper.ResetCenter();
            Assert.False(mapper.HasCenter);
            // With no centre, this Map captures alpha 20 as the new centre, giving 0.5.
            Assert.Equal(0.5, mapper.Map(Packet(20, 0)).MonitorU, 9);
        }

        [Fact]
        public void InvertAndSensitivityScaleTheAim()
        {
            PhoneAimMapper mapper = DirectAim();
            // Captures the centre at zero for the mappings that follow.
            mapper.Map(Packet(0, 0));

            // Alpha +10 gives 0.5 - 0.2 for U and beta +7 gives 0.5 - 0.2 for V, so a higher beta
            // moves the point up.
            Assert.Equal(0.3, mapper.Map(Packet(10, 7)).MonitorU, 9);
            Assert.Equal(0.3, mapper.Map(Packet(10, 7)).MonitorV, 9);
            mapper.Settings.InvertX = true;
            mapper.Settings.InvertY = true;
            // Inversion mirrors both offsets around the middle: 0.5 + 0.2 = 0.7.
            Assert.Equal(0.7, mapper.Map(Packet(10, 7)).MonitorU, 9);
            Assert.Equal(0.7, mapper.Map(Packet(10, 7)).MonitorV, 9);
            mapper.Settings.SensitivityX = 2;
            // Sensitivity 2 doubles the inverted offset: 0.5 + 0.4 = 0.9.
            Assert.Equal(0.9, mapper.Map(Packet(10, 0)).MonitorU, 9);
            mapper.Settings.SensitivityX = 0;
            // A sensitivity of zero still leaves a 0.01 offset from 10 degrees, so zero is not
            // applied as a plain multiplier.
            Assert.Equal(0.51, mapper.Map(Packet(10, 0)).MonitorU, 9);
        }

        [Fact]
        public void AimWrapsAcrossZeroDegrees()
        {
            // The delta is the first angle minus the second, brought into -180 to 180. For
            // example, 10 - 350 = -340 becomes +20 and 190 - 0 becomes -170, while exactly 180
            // stays positive.
            Assert.Equal(20.0, PhoneAimMapper.AngleDeltaDegrees(10, 350));
            Assert.Equal(-20.0, PhoneAimMapper.AngleDeltaDegrees(350, 10));
            Assert.Equal(180.0, PhoneAimMapper.AngleDeltaDegrees(180, 0));
            Assert.Equal(-170.0, PhoneAimMapper.AngleDeltaDegrees(190, 0));

            PhoneAimMapper mapper = DirectAim();
            mapper.Map(Packet(350, 0));
            // Going from centre 350 to 10 is +20 degrees, not -340, giving 0.5 - 0.4 = 0.1.
            Assert.Equal(0.1, mapper.Map(Packet(10, 0)).MonitorU, 9);
        }

        [Fact]
        public void FlagsOffscreenAimAndClampsTheMonitorPoint()
        {
            PhoneAimMapper mapper = DirectAim();
            mapper.Map(Packet(0, 0));
            // Alpha 320 wraps to -40 degrees and beta 20 is beyond the top, so the point leaves
            // the screen to the right and top.
            PhoneAimResult result = mapper.Map(Packet(320, 20));

            // SensorAimU keeps the unclamped 0.5 + 0.8, while MonitorU and MonitorV are clamped
            // into 0 to 1.
            Assert.Equal(1.3, result.SensorAimU, 9);
            Assert.Equal(1.0, result.MonitorU);
            Assert.Equal(0.0, result.MonitorV);
            Assert.True(result.IsOffscreenRight);
            Assert.True(result.IsOffscreenTop);
            Assert.False(result.IsOffscreenLeft);
            Assert.False(result.IsOffscreenBottom);
            Assert.True(result.IsOffscreen);
            Assert.False(result.IsInsideMonitor);
            // Returning to the centre clears the offscreen flags on the next sample.
            Assert.True(mapper.Map(Packet(0, 0)).IsInsideMonitor);
        }

        [Fact]
        public void EdgeSnapPullsNearEdgesOutToThem()
        {
            PhoneAimMapper mapper = DirectAim();
            mapper.Settings.EdgeSnap = 0.05;
            mapper.Map(Packet(0, 0));

            // Alpha 23 gives 0.5 - 0.46 = 0.04, within 0.05 of the left edge. It snaps to 0 and
            // counts as on the edge, but still on screen.
            PhoneAimResult nearLeft = mapper.Map(Packet(23, 0));
            Assert.Equal(0.0, nearLeft.MonitorU);
            Assert.True(nearLeft.AtScreenEdge);
            Assert.False(nearLeft.IsOffscreen);
            // The mirrored turn gives 0.96, which snaps to the right edge.
            Assert.Equal(1.0, mapper.Map(Packet(-23, 0)).MonitorU);
            PhoneAimResult middle = mapper.Map(Packet(5, 0));
            // 0.4 is far from both edges and is left as it is.
            Assert.Equal(0.4, middle.MonitorU, 9);
            Assert.False(middle.AtScreenEdge);

            // The snap is capped at 0.2.
            mapper.Settings.EdgeSnap = 0.5;
            // With the cap at 0.2, 17.5 degrees gives 0.15 and snaps to 0, while 10 degrees gives
            // 0.3, which is outside the band and stays.
            Assert.Equal(0.0, mapper.Map(Packet(17.5, 0)).MonitorU);
            Assert.Equal(0.3, mapper.Map(Packet(10, 0)).MonitorU, 9);
        }

        [Fact]
        public void DeadzoneHoldsSmallMovesAndSmoothingEasesIn()
        {
            PhoneAimMapper mapper = DirectAim();
            mapper.Settings.Deadzone = 0.02;
            mapper.Map(Packet(0, 0));
            // Alpha -0.5 would move U by 0.01, under the 0.02 deadzone, so the point holds at 0.5.
            Assert.Equal(0.5, mapper.Map(Packet(-0.5, 0)).MonitorU, 9);
            // A 0.03 move passes the deadzone and is applied whole, not reduced by the deadzone
            // width.
            Assert.Equal(0.53, mapper.Map(Packet(-1.5, 0)).MonitorU, 9);

            mapper = DirectAim();
            mapper.Settings.Smoothing = 0.8;
            mapper.Map(Packet(0, 0));
            // Raw U is 1.0 at -25 degrees, and smoothing 0.8 moves a fifth of the way each sample:
            // 0.5 + 0.1 = 0.6, then 0.6 + 0.08 = 0.68.
            Assert.Equal(0.6, mapper.Map(Packet(-25, 0)).SensorAimU, 9);
            Assert.Equal(0.68, mapper.Map(Packet(-25, 0)).SensorAimU, 9);

            // A new centre drops the filter, so the next point is taken as it is.
            mapper.SetCenter(new PhoneOrientation { Alpha = 0, Beta = 0 });
            Assert.Equal(1.0, mapper.Map(Packet(-25, 0)).SensorAimU, 9);

            mapper.Settings.Smoothing = 5;
            // A smoothing of 5 behaves as 0.95 here: 0.5 + 0.05 × 0.5 = 0.525.
            mapper.ResetMotionFilter();
            // After the filter reset this sample is taken as it is and becomes the starting point
            // for the eased step.
            mapper.Map(Packet(0, 0));
            Assert.Equal(0.525, mapper.Map(Packet(-25, 0)).SensorAimU, 9);
        }

        [Fact]
        public void RelativeMouseAnchorsThenMovesByTheDelta()
        {
            PhoneRelativeMouseMapper mapper = new PhoneRelativeMouseMapper();
            // The first sample only records the angles, so there is no previous sample and no
            // movement.
            PhoneRelativeMouseResult first = mapper.Map(Packet(100, 0));
            Assert.True(first.HasOrientation);
            Assert.False(first.HasPreviousSample);
            Assert.False(first.HasMovement);

            // Alpha +0.5 and beta -1 give Dx -9 and Dy 18, so each degree is 18 pixels, with both
            // axes reversed in sign.
            PhoneRelativeMouseResult second = mapper.Map(Packet(100.5, -1));
            Assert.True(second.HasMovement);
            Assert.Equal(-9, second.Dx);
            Assert.Equal(18, second.Dy);

            // A packet with no orientation reports none.
            Assert.False(mapper.Map(new PhoneGyroPacket()).HasOrientation);
            mapper.Reset();
            // After Reset the next sample anchors again; the following +2 degrees gives 2 × -18 =
            // -36.
            Assert.False(mapper.Map(Packet(0, 0)).HasMovement);
            Assert.Equal(-36, mapper.Map(Packet(2, 0)).Dx);
        }

        [Fact]
        public void RelativeMouseDeadzoneSmoothingAndClamp()
        {
            PhoneRelativeMouseMapper mapper = new PhoneRelativeMouseMapper();
            // Anchors at 359 so that the next step crosses zero.
            mapper.Map(Packet(359, 0));
            // 359 to 1 is +2 degrees through the wrap, giving -36.
            Assert.Equal(-36, mapper.Map(Packet(1, 0)).Dx);
            // The raw +4 degrees would be -72; smoothing eases it from the previous -36 to -67.
            Assert.Equal(-67, mapper.Map(Packet(5, 0)).Dx);

            // Below the deadzone nothing moves and the filter starts over.
            PhoneRelativeMouseResult still = mapper.Map(Packet(5.01, 0));
            Assert.False(still.HasMovement);
            // DeltaAlpha still reports the 0.01 turn even though it produces no movement.
            Assert.Equal(0.01, still.DeltaAlpha, 9);
            // Because the filter restarted, the next +4 degrees gives the full -72 with no easing.
            Assert.Equal(-72, mapper.Map(Packet(9.01, 0)).Dx);

            PhoneRelativeMouseResult fast = mapper.Map(Packet(29.01, -20));
            // The 20-degree turn is far beyond the per-tick limit. Both axes are clamped to 80
            // pixels, while RawDx keeps the larger unclamped value.
            Assert.Equal(-80, fast.Dx);
            Assert.Equal(80, fast.Dy);
            Assert.True(fast.RawDx < -300);

            mapper.Settings.InvertX = true;
            mapper.Settings.MaxPixelsPerTick = 0;
            mapper.ResetMotionFilter();
            // The inverted +1 degree would be +18, but a limit of zero still lets one pixel
            // through. The previous sample survives the filter reset, so the delta is measured
            // from 29.01.
            Assert.Equal(1, mapper.Map(Packet(30.01, -20)).Dx);
        }

        [Fact]
        public void DeliveryWalksTheCursorToTheTarget()
        {
            PhoneAimTargetDelivery delivery = new PhoneAimTargetDelivery();
            // The first target sets the endpoint directly to 50, 50, so nothing is left to walk.
            Assert.True(delivery.SetProjectedTarget(0.5, 0.5, 100, 100));
            Assert.Equal(50, delivery.LastSentX);
            Assert.False(delivery.HasPendingMovement);

            // The new target 100, 30 is 50 to the right of and 20 above the endpoint.
            delivery.SetProjectedTarget(1.0, 0.3, 100, 100);
            int dx, dy, steps = 0;
            // With 20 pixels per axis per step the walk is (20, -20), (20, 0), (10, 0). The loop
            // commits each step, and the next step is computed from the committed position.
            while (delivery.TryGetNextStep(20, 20, out dx, out dy))
            {
                Assert.InRange(dx, 0, 20);
                Assert.InRange(dy, -20, 0);
                delivery.CommitStep(dx, dy);
                steps++;
            }
            Assert.Equal(3, steps);
            Assert.Equal(100, delivery.LastSentX);
            Assert.Equal(30, delivery.LastSentY);
        }

        [Fact]
        public void DeliveryRejectsBadTargetsAndLimitsSteps()
        {
            PhoneAimTargetDelivery delivery = new PhoneAimTargetDelivery();
            // NaN or infinite coordinates and a zero or negative size are refused and leave no
            // target.
            Assert.False(delivery.SetProjectedTarget(double.NaN, 0.5, 100, 100));
            Assert.False(delivery.SetProjectedTarget(0.5, double.PositiveInfinity, 100, 100));
            Assert.False(delivery.SetProjectedTarget(0.5, 0.5, 0, 100));
            Assert.False(delivery.SetProjectedTarget(0.5, 0.5, 100, -1));
            Assert.False(delivery.HasTarget);

            delivery.SetProjectedTarget(0.5, 0.5, 101, 101);
            // 101 × 0.5 = 50.5 lands on 51.
            Assert.Equal(51, delivery.TargetX);
            delivery.SetProjectedTarget(1.5, -0.5, 101, 101);
            // Out-of-range coordinates clamp to the edges, and the right edge is the full width
            // 101 rather than 100.
            Assert.Equal(101, delivery.TargetX);
            Assert.Equal(0, delivery.TargetY);

            int dx, dy;
            // A step limit of zero on x still moves one pixel toward 101, and y moves the full 7
            // toward 0.
            Assert.True(delivery.TryGetNextStep(0, -7, out dx, out dy));
            Assert.Equal(1, dx);
            Assert.Equal(-7, dy);

            // A commit stops at the target and drops a step that points away.
            delivery.CommitStep(500, 3);
            Assert.Equal(101, delivery.LastSentX);
            // X stops at 101 instead of 551, and the +3 on y would move away from 0, so y stays at
            // 51.
            Assert.Equal(51, delivery.LastSentY);
        }

        [Fact]
        public void InvalidateKeepsTheEndpoint()
        {
            PhoneAimTargetDelivery delivery = new PhoneAimTargetDelivery();
            delivery.SetProjectedTarget(0.1, 0.1, 100, 100);
            // Invalidating clears only the target; the endpoint stays at 10, 10.
            delivery.InvalidateTarget();
            Assert.True(delivery.HasEndpoint);
            Assert.False(delivery.HasTarget);

            int dx, dy;
            // With no target there is no step, and a commit is ignored.
            Assert.False(delivery.TryGetNextStep(10, 10, out dx, out dy));
            delivery.CommitStep(5, 5);
            Assert.Equal(10, delivery.LastSentX);

            delivery.SetProjectedTarget(0.9, 0.1, 100, 100);
            // A target set while an endpoint exists does not jump there; it leaves 80 pixels
            // pending to be walked.
            Assert.Equal(10, delivery.LastSentX);
            Assert.True(delivery.HasPendingMovement);

            // Reset clears the endpoint too, so the next target starts without one, as in the
            // first delivery test.
            delivery.Reset();
            Assert.False(delivery.HasEndpoint);
        }
    }
}
