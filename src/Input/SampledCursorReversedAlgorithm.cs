/*
 * Plans the raw mouse moves that bring the remote cursor from a known or unknown logical position
 * to a target logical position, reversing the sampled lookup. Only samples whose logical result is
 * purely horizontal are kept; they map a logical distance to a raw delta, and the same map is used
 * for both axes. When the current position is unknown, the plan first drives the cursor into a
 * chosen corner with repeated maximum deltas, so that the start is known. The remaining distance
 * on each axis is then covered by repeated largest-sample moves plus one closest-sample move for
 * the remainder.
 */
using Brimerix.Geometry;
using Brimerix.Search;
using Brimerix.UiCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Brimerix.Input
{
    public class SampledCursorReversedAlgorithm
    {
        private readonly double[] _keys;
        private readonly double _absoluteMaxJump;
        private readonly double _maxKnownAxisLogicalMove;
        private readonly int _maxKnownAxisMoveDelta;
        private readonly RemoteCursorPlane _remoteCursorPlane;
        /// <summary>
        /// Describes one planned raw move; DelayAfter stays zero except on the final corner-reset
        /// move.
        /// </summary>
        public class MoveDesc
        {
            public int Dx;
            public int Dy;
            public int DelayAfter;

            public override string ToString()
            {
                return $"[({Dx},{Dy}), DelayAfter={DelayAfter}]";
            }
        }
        public static SortedDictionary<double, int> FormatSamplesToSingleAxisMap(List<double> samples)
        {
            var samplesMap = new SortedDictionary<double, int>();
            if (samples.Count % SampledCursorAlgorithm.SamplesStride != 0)
            {
                Logger.Error($"Invalid samples count {samples.Count}");
                return samplesMap;
            }

            for (int i = 0; i < samples.Count; i += SampledCursorAlgorithm.SamplesStride)
            {
                // Keeps only samples whose logical Y is zero, keyed by their logical X; a repeated
                // logical X makes Add throw.
                if (samples[i + SampledCursorAlgorithm.LogicalYOffset] == 0)
                {
                    double key = samples[i + SampledCursorAlgorithm.LogicalXOffset];
                    int value = ((int)samples[i + SampledCursorAlgorithm.DxOffset]);
                    samplesMap.Add(key, value);
                }
            }
            return samplesMap;
        }

        private readonly SortedDictionary<double, int> _singleAxisSamplesMap = new SortedDictionary<double, int>();

        public SampledCursorReversedAlgorithm(RemoteCursorPlane remoteCursorPlane, SortedDictionary<double, int> singleAxisSamplesMap, double absoluteMaxJump)
        {
            Logger.Log($"map size={singleAxisSamplesMap.Count}, max jump={absoluteMaxJump}");
            _remoteCursorPlane = remoteCursorPlane;
            _absoluteMaxJump = absoluteMaxJump;
            _singleAxisSamplesMap = singleAxisSamplesMap;
            // The SortedDictionary yields its keys in ascending order, so _keys is ready for
            // binary search and its last entry is the largest known single-axis move; an empty map
            // makes Last() throw.
            _keys = _singleAxisSamplesMap.Keys.ToArray<double>();
            _maxKnownAxisLogicalMove = _keys.Last();
            _maxKnownAxisMoveDelta = _singleAxisSamplesMap[_maxKnownAxisLogicalMove];
            Logger.Log($"max single axis sample move {_maxKnownAxisLogicalMove}, for delta {_maxKnownAxisMoveDelta}");
        }

        public List<MoveDesc> CalculateRequiredMoves(Point? logicalCurrent, Point logicalDest, RectangleEdge resetCorner, int errorMargin)
        {
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"current=({logicalCurrent}), dest=({logicalDest}), resetCorner={resetCorner}, errorMargin={errorMargin}");
            }
            // The margin is at least 1, so a remainder of 1 logical unit or less is dropped rather
            // than sent.
            errorMargin = Math.Max(1, errorMargin);
            var moveDescList = new List<MoveDesc>();
            // The (-1,-1) value is replaced below whenever logicalCurrent is null, so it never
            // reaches the distance calculation.
            Point logicalPos = logicalCurrent ?? new Point(-1, -1);
            if (logicalCurrent == null)
            {
                // After the reset, the assumed position is the chosen corner moved inward by
                // LogicalCornerInset on both axes.
                double inset = _remoteCursorPlane.LogicalCornerInset;
                int maxDelta = PassthroughConfig.MAX_HID_DELTA;
                int dx, dy;
                if (resetCorner == RectangleEdge.TopLeft)
                {
                    Logger.Log($"no known position, resetting to top left corner");
                    dx = -maxDelta; dy = -maxDelta;
                    logicalPos = new Point(inset, inset);
                }
                else if (resetCorner == RectangleEdge.TopRight)
                {
                    Logger.Log($"no known position, resetting to top right corner");
                    dx = maxDelta; dy = -maxDelta;
                    logicalPos = new Point(_remoteCursorPlane.LogicalWidth - inset, inset);
                }
                else if (resetCorner == RectangleEdge.BottomRight)
                {
                    Logger.Log($"no known position, resetting to bottom right corner");
                    dx = maxDelta; dy = maxDelta;
                    logicalPos = new Point(_remoteCursorPlane.LogicalWidth - inset, _remoteCursorPlane.LogicalHeight - inset);
                }
                else // bottom left, also used for any other corner value
                {
                    Logger.Log($"no known position, resetting to bottom left corner");
                    dx = -maxDelta; dy = maxDelta;
                    logicalPos = new Point(inset, _remoteCursorPlane.LogicalHeight - inset);
                }
                
                // Enough full jumps to cross the larger logical dimension, so the cursor ends in
                // the corner from any starting point; only the last jump carries a DelayAfter of
                // 200.
                int maxJumps = GetMaxJumpsForWholeScreen();
                Logger.Log($"jumping max value {maxJumps} times");
                for (int i = 0; i < maxJumps; i++)
                {
                    moveDescList.Add(new MoveDesc() { Dx = dx, Dy = dy, DelayAfter = (i == maxJumps - 1 ? 200 : 0) });
                }
            }

            double requiredLogicalDx = logicalDest.X - logicalPos.X;
            double requiredLogicalDy = logicalDest.Y - logicalPos.Y;
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"required logicalDx={requiredLogicalDx}, logicalDy={requiredLogicalDy}");
            }
            var logicalXAbs = Math.Abs(requiredLogicalDx);
            var logicalYAbs = Math.Abs(requiredLogicalDy);
            // A zero distance gets direction +1, and this does no harm because no move is
            // generated for a zero distance.
            int logicalXDir = requiredLogicalDx < 0 ? -1 : 1;
            int logicalYDir = requiredLogicalDy < 0 ? -1 : 1;

            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"max move {_maxKnownAxisLogicalMove}");
            }
            double currentLogicalX = logicalXAbs;
            // The strict > leaves a remainder in (0, max]; for example, a largest move of 50 for
            // delta 20 and a required dx of -120 give two moves of -20, leaving 20 for the
            // closest-sample step.
            while (currentLogicalX > _maxKnownAxisLogicalMove)
            {
                moveDescList.Add(new MoveDesc() { Dx = _maxKnownAxisMoveDelta * logicalXDir, Dy = 0 });
                currentLogicalX -= _maxKnownAxisLogicalMove;
            }

            double currentLogicalY = logicalYAbs;
            // The Y moves reuse the horizontal sample map, and all X moves are queued before any Y
            // move.
            while (currentLogicalY > _maxKnownAxisLogicalMove)
            {
                moveDescList.Add(new MoveDesc() { Dx = 0, Dy = _maxKnownAxisMoveDelta * logicalYDir });
                currentLogicalY -= _maxKnownAxisLogicalMove;
            }

            if (currentLogicalX > errorMargin)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log($"starting search for closest move to X {currentLogicalX}");
                }
                // Picks the sample key nearest the remainder, so the final position can differ
                // from the target by the gap between the remainder and that key.
                double found = BinaryClosestSearch.FindClosestValue<double>(_keys, currentLogicalX);
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log($"found closest move to X {found}");
                }

                int deltaDx = logicalXDir * _singleAxisSamplesMap[found];
                moveDescList.Add(new MoveDesc() { Dx = deltaDx, Dy = 0 });
            }

            if (currentLogicalY > errorMargin)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log($"starting search for closest move to Y {currentLogicalY}");
                }
                double found = BinaryClosestSearch.FindClosestValue<double>(_keys, currentLogicalY);
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log($"found closest move to Y {found}");
                }

                int deltaDy = logicalYDir * _singleAxisSamplesMap[found];
                moveDescList.Add(new MoveDesc() { Dx = 0, Dy = deltaDy });
            }

            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"to move delta ({requiredLogicalDx},{requiredLogicalDy}), moves {string.Join(",", moveDescList)}");
            }
            return moveDescList;
        }

        public int GetMaxJumpsForWholeScreen()
        {
            // Example: a logical size of 1920x1080 with a jump of 500 gives 1920/500 = 3.84,
            // truncated to 3, plus 1, which makes 4 jumps.
            return ((int)(Math.Max(_remoteCursorPlane.LogicalWidth, _remoteCursorPlane.LogicalHeight) / _absoluteMaxJump)) + 1;
        }
    }
}
