using Brimerix.Geometry;

namespace Brimerix.Input
{
    public interface IMouseTransitioner
    {
        /// <summary>
        /// Local screen RectangleEdge
        /// </summary>
        RectangleEdge LocalEdge {
            get;
            set;
        }
        /// <summary>
        /// Remote screen RectangleEdge
        /// </summary>
        RectangleEdge? RemoteEdge {
            get;
            set;
        }

        /// <summary>
        /// Sets the algorithm used to map coordinates back when the cursor returns from the remote
        /// screen.
        /// </summary>
        void SetAlgorithm(SampledCursorReversedAlgorithm algorithm);

        /// <summary>
        /// attempt to transition to the remote screen at the given normalized
        /// exit position (resides on [0,1]); returns whether the transition was allowed
        /// </summary>
        bool TransitionToRemote(double normalizedExitXPos, double normalizedExitYPos);

        /// <summary>
        /// A null coordinate means there is no known position on the edge to return to.
        /// </summary>
        void TransitionToLocal(double? normalizedCoordinate);

        bool AllowTransitionToRemote();
    }
}
