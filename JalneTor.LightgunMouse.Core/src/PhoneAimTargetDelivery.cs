/*
 * Turns a normalized projected aim point into integer endpoint coordinates and meters movement
 * toward it in bounded steps. SetProjectedTarget scales U and V into the 0..span range, and the
 * first valid call also seeds the last-sent position, so that call produces no jump. Callers ask
 * TryGetNextStep for a clamped delta, send it, then pass it to CommitStep to advance the last-sent
 * position, repeating until no movement remains. InvalidateTarget pauses stepping but keeps the
 * last-sent position, while Reset clears all state.
 */
using System;

namespace JalneTor.LightgunMouse.Core
{
    public sealed class PhoneAimTargetDelivery
    {
        private bool _hasEndpoint;
        private bool _hasTarget;
        private int _lastSentX;
        private int _lastSentY;
        private int _targetX;
        private int _targetY;

        public bool HasEndpoint { get { return _hasEndpoint; } }
        public bool HasTarget { get { return _hasTarget; } }
        public bool HasPendingMovement
        {
            get { return _hasEndpoint && _hasTarget && (_lastSentX != _targetX || _lastSentY != _targetY); }
        }
        public int LastSentX { get { return _lastSentX; } }
        public int LastSentY { get { return _lastSentY; } }
        public int TargetX { get { return _targetX; } }
        public int TargetY { get { return _targetY; } }

        public bool SetProjectedTarget(double projectedU, double projectedV, double spanX, double spanY)
        {
            // Non-finite inputs and non-positive spans are rejected without touching state, so any
            // earlier target stays in effect.
            if (double.IsNaN(projectedU) || double.IsInfinity(projectedU) ||
                double.IsNaN(projectedV) || double.IsInfinity(projectedV) ||
                double.IsNaN(spanX) || double.IsInfinity(spanX) ||
                double.IsNaN(spanY) || double.IsInfinity(spanY) ||
                spanX <= 0 || spanY <= 0)
            {
                return false;
            }

            int x = ToEndpoint(projectedU, spanX);
            int y = ToEndpoint(projectedV, spanY);
            _targetX = x;
            _targetY = y;
            _hasTarget = true;

            // The first target only seeds the last-sent point, so no step is produced until a
            // later target differs from it.
            if (!_hasEndpoint)
            {
                _lastSentX = x;
                _lastSentY = y;
                _hasEndpoint = true;
            }

            return true;
        }

        public void InvalidateTarget()
        {
            _hasTarget = false;
        }

        public bool TryGetNextStep(int maxStepX, int maxStepY, out int dx, out int dy)
        {
            dx = 0;
            dy = 0;
            if (!_hasEndpoint || !_hasTarget)
            {
                return false;
            }

            // A zero or negative limit still yields a magnitude of at least 1; e.g. maxStepX -5
            // gives 5, so a distance of 12 is covered as 5, 5, then 2.
            int stepX = Math.Max(1, Math.Abs(maxStepX));
            int stepY = Math.Max(1, Math.Abs(maxStepY));
            dx = Clamp(_targetX - _lastSentX, -stepX, stepX);
            dy = Clamp(_targetY - _lastSentY, -stepY, stepY);
            return dx != 0 || dy != 0;
        }

        public void CommitStep(int dx, int dy)
        {
            if (!_hasEndpoint || !_hasTarget)
            {
                return;
            }

            // The committed delta need not match the one returned, because MoveToward limits it
            // against the current target.
            _lastSentX = MoveToward(_lastSentX, _targetX, dx);
            _lastSentY = MoveToward(_lastSentY, _targetY, dy);
        }

        public void Reset()
        {
            _hasEndpoint = false;
            _hasTarget = false;
            _lastSentX = 0;
            _lastSentY = 0;
            _targetX = 0;
            _targetY = 0;
        }

        private static int ToEndpoint(double normalized, double span)
        {
            // Example: U 0.5 with span 1919 gives 959.5, which rounds away from zero to 960; U 1.3
            // clamps to 1.0 and gives 1919.
            return (int)Math.Round(Clamp(normalized, 0.0, 1.0) * span, MidpointRounding.AwayFromZero);
        }

        private static int MoveToward(int current, int target, int requestedStep)
        {
            int distance = target - current;
            if (distance == 0)
            {
                return current;
            }

            // The step is capped at the remaining distance, so it never overshoots; e.g. distance
            // 3 with a step of 5 moves 3.
            int allowed = Clamp(requestedStep, -Math.Abs(distance), Math.Abs(distance));
            // A step pointing away from the target is dropped rather than moving backward.
            if (distance > 0 && allowed < 0)
            {
                allowed = 0;
            }
            else if (distance < 0 && allowed > 0)
            {
                allowed = 0;
            }

            return current + allowed;
        }

        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        private static double Clamp(double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }
    }
}
