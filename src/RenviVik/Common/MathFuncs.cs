using System.Drawing;

namespace RenviVik.Common
{
    internal static class MathFuncs
    {
        // the value at x on the straight line through p1 and p2; outside them the line goes on
        internal static float LinearInterpolate(float x, PointF p1, PointF p2)
        {
            return p1.Y + (x - p1.X) * (p2.Y - p1.Y) / (p2.X - p1.X);
        }
    }
}
