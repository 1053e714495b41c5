/*
 * Declares screen-geometry queries: virtual and primary rectangles, rectangle lookup,
 * single-screen test, screen count.
 */
using System.Drawing;

namespace Brimerix.Input
{
    public interface IScreenApi
    {
        Rectangle GetVirtualScreenRect();
        Rectangle GetPrimaryScreenRect();
        Rectangle GetScreenRect(Rectangle rc);
        bool IsRectInSingleScreen(Rectangle rc);
        int GetNumberOfScreens();
    }
}
