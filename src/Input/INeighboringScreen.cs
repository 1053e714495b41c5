/*
 * Declares one read-only rectangle giving a neighboring screen's area.
 */
using System.Drawing;

namespace Brimerix.Input
{
    public interface INeighboringScreen
    {
        Rectangle ScreenRectangle { get; }
    }
}
