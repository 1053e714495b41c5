/*
 * Declares a window that is created at a screen edge, raises raw input events, and can be raised
 * or lowered.
 */
using Brimerix.Geometry;
using System;

namespace Brimerix.Input
{
    public interface ICapturingWindow
    {
        string WindowTitle { get; set; }

        event EventHandler<RawInputEventArgs> Input;

        IntPtr Create(RectangleEdge edge);
        void Destroy();
        IntPtr GetHandle();

        void BringToTop();
        void RemoveFromTop();
    }
}
