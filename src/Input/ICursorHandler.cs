/*
 * Declares cursor control: clipping a coordinate at an edge, locking, showing, hiding and
 * positioning it.
 */
namespace Brimerix.Input
{
    public interface ICursorHandler
    {
        int ClipCoordinate(Brimerix.Geometry.RectangleEdge edge, int coordinate);

        void Lock();

        void Unlock();

        void Show();

        void Hide();

        void SetPos(int? x, int? y);
    }
}
