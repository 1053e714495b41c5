using System;

namespace Brimerix.Geometry
{
    /// <summary>
    /// A side of a rectangle, or a corner as the union of two sides. The companion app sends edges
    /// as these numbers. The files of several versions spell the sides several ways, so the other
    /// spellings are aliases of the same values.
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

        LEFT = Left,
        TOP = Top,
        RIGHT = Right,
        BOTTOM = Bottom,
        Up = Top,
        Down = Bottom,
        Buttom = Bottom,
    }
}
