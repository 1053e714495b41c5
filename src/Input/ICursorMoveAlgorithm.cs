namespace Brimerix.Input
{
    public enum CursorAlgorithmType
    {
        Samples,
        Function,
    }

    /// <summary>
    /// Chooses which of the algorithms listed in CursorAlgorithmType converts PC movement into
    /// phone movement.
    /// </summary>
    public interface ICursorMoveAlgorithm
    {
        /// <summary>
        /// Get normalized delta between PC and Mobile screen dimensions
        ///
        /// for example, if mobile screen is smaller than PC screen, moving a pixel on
        /// the mobile might mean moving more than a pixel on the PC
        /// or more likely, the need to move less pixels on mobile than actual pixels moved on PC
        /// this normalized delta takes it into account
        /// </summary>
        void CalcLogicalDelta(int dx, int dy, out double logicalDx, out double logicalDy);
    }
}
