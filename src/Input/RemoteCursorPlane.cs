/*
 * Holds the remote screen's pixel resolution, scale, logical size and corner inset, and tells
 * listeners through Updated after all values have been replaced together.
 */
using System;

namespace Brimerix.Input
{
    public class RemoteCursorPlane
    {
        public int ResolutionWidth { get; private set; }
        public int ResolutionHeight { get; private set; }
        public double Scale { get; private set; }
        public int LogicalWidth { get; private set; }
        public int LogicalHeight { get; private set; }
        public double LogicalCornerInset { get; private set; }
        /// <summary>
        /// This is a plain delegate field, not an event; RemoteCursorPositionAnalyzer attaches here
        /// to rebuild its logical rectangle and re-clamp its tracked position.
        /// </summary>
        public Action Updated;

        public void Update(int resolutionWidth, int resolutionHeight, double scale, int logicalWidth, int logicalHeight, double logicalCornerInset)
        {
            ResolutionWidth = resolutionWidth;
            ResolutionHeight = resolutionHeight;
            Scale = scale;
            LogicalWidth = logicalWidth;
            LogicalHeight = logicalHeight;
            LogicalCornerInset = logicalCornerInset;
            // Raised only after every property is set, so handlers read a consistent geometry.
            Updated?.Invoke();
        }

        public override string ToString()
        {
            return $"Resolution=({ResolutionWidth}, {ResolutionHeight}), Scale={Scale}, Logical=({LogicalWidth}, {LogicalHeight}), CornerInset={LogicalCornerInset})";
        }
    }
}
