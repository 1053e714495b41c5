using System;

namespace Brimerix.Geometry
{
    /// <summary>
    /// A side of a rectangle, or a corner as the union of two sides. The companion app sends edges
    /// as these numbers.
    /// </summary>
    [Flags]
    public enum RectangleEdge
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        TopLeft = Top | Left,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right,
    }
}
