using System.Drawing;
using Brimerix.Geometry;
using Brimerix.UiCommon;

namespace Brimerix.Input
{
    public class CursorAdjuster
    {
        private readonly INeighboringScreen _screen;

        public CursorAdjuster(INeighboringScreen screen)
        {
            _screen = screen;
        }

        /// <summary>
        /// Left and Right keep X fixed on that edge and carry the coordinate as Y; Top and Bottom
        /// carry it as X.
        /// </summary>
        public Point AdjustOnPc(RectangleEdge edge, int coordinate)
        {
            var normalizedCoordinate = NormalizeCoordinate(edge, coordinate);
            Logger.Log($"Coordinate {coordinate} normalized to {normalizedCoordinate} according to {_screen.ScreenRectangle}");

            switch (edge)
            {
                case RectangleEdge.Left:
                    return new Point(_screen.ScreenRectangle.Left, normalizedCoordinate);
                case RectangleEdge.Right:
                    // Right is Left + Width, so this X sits one past the last pixel column; Bottom
                    // below behaves the same way.
                    return new Point(_screen.ScreenRectangle.Right, normalizedCoordinate);
                case RectangleEdge.Bottom:
                    return new Point(normalizedCoordinate, _screen.ScreenRectangle.Bottom);
                case RectangleEdge.Top:
                // Any edge value other than Left, Right or Bottom also lands here and maps onto
                // the top edge.
                default:
                    return new Point(normalizedCoordinate, _screen.ScreenRectangle.Top);
            }
        }

        private int NormalizeCoordinate(RectangleEdge edge, int coordinate)
        {
            // (left, right) : normalize y value 
            // (top, bottom) : normalize x value

            if (edge == RectangleEdge.Left || edge == RectangleEdge.Right)
            {
                // Clamp inclusively to Bottom, which is Top + Height. For a 1920x1080 screen at
                // (0,0), y = 1200 becomes 1080 and y = -5 becomes 0.
                if (coordinate > _screen.ScreenRectangle.Bottom)
                {
                    return _screen.ScreenRectangle.Bottom;
                }
                if (coordinate < _screen.ScreenRectangle.Top)
                {
                    return _screen.ScreenRectangle.Top;
                }
            }
            else if (edge == RectangleEdge.Top || edge == RectangleEdge.Bottom)
            {
                if (coordinate > _screen.ScreenRectangle.Right)
                {
                    return _screen.ScreenRectangle.Right;
                }
                if (coordinate < _screen.ScreenRectangle.Left)
                {
                    return _screen.ScreenRectangle.Left;
                }
            }

            // Already within bounds, or the edge matched neither pair.
            return coordinate;
        }
    }
}
