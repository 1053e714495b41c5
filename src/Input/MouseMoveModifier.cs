/*
 * Scales a mouse delta by Sensitivity and caps each axis at Clip; if either axis is capped, both
 * are shrunk by the same ratio so the move keeps its direction.
 */
using System;

namespace Brimerix.Input
{
    public class MouseMoveModifier
    {
        public int Clip = int.MaxValue;
        public double Sensitivity = 1.0;

        public void Modify(int x, int y, out int dx, out int dy)
        {
            x = (int)(x * Sensitivity);
            y = (int)(y * Sensitivity);
            int xSign = x < 0 ? -1 : 1;
            int ySign = y < 0 ? -1 : 1;
            dx = xSign * Math.Min(Math.Abs(x), Clip);
            dy = ySign * Math.Min(Math.Abs(y), Clip);
            // Example: Clip=10 and scaled (20,5) give ratioX 0.5, so the result is (10,2); an axis
            // left unchanged, including zero, keeps ratio 1 and is never divided.
            double ratioX = (dx == x) ? 1.0 : (double)dx / x;
            double ratioY = (dy == y) ? 1.0 : (double)dy / y;
            double clipRatio = Math.Min(ratioX, ratioY);
            if (clipRatio != 1.0)
            {
                dx = (int)(x * clipRatio);
                dy = (int)(y * clipRatio);
            }
        }
    }
}
