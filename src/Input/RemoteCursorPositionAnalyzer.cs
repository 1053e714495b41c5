/*
 * Tracks an estimated cursor position on the remote screen in logical units. Each mouse delta the
 * input sender reports goes through a cursor-move algorithm, and the result is clamped to the
 * logical rectangle. When the sender is actively sending mouse input and the clamped position
 * touches a side, EdgeReached is raised once for each side touched. Start captures the algorithm
 * and rectangle and subscribes to the sender and the cursor plane, and Stop unsubscribes. Changes
 * to the cursor plane rebuild the rectangle and pull any known position back inside it.
 */
using Brimerix.Geometry;
using Brimerix.UiCommon;
using System;
using System.Windows;

namespace Brimerix.Input
{
    public class RemoteCursorPositionAnalyzer
    { 
        private readonly IInputSender _inputSender;

        private ICursorMoveAlgorithm _algorithm;
        private Rect _logicalRect;
        private RemoteCursorPlane _remoteCursorPlane;

        public event Action<RectangleEdge> EdgeReached;

        /// <summary>
        /// Null means the position is unknown, and the next delta is then applied from the center
        /// of the rectangle.
        /// </summary>
        public Point? RemoteLogicalPos { get; set; } = null;

        public RemoteCursorPositionAnalyzer(IInputSender inputSender, RemoteCursorPlane remoteCursorPlane)
        {
            Logger.LogFunction();
            _inputSender = inputSender;
            _remoteCursorPlane = remoteCursorPlane;
        }

        public void Start(ICursorMoveAlgorithm algorithm, Point? startPosition)
        {
            Logger.Log($"logicalWidth={_remoteCursorPlane.LogicalWidth}, logicalHeight={_remoteCursorPlane.LogicalHeight}");
            _algorithm = algorithm;
            _logicalRect = GetLogicalRect();
            RemoteLogicalPos = startPosition;
            _inputSender.SentMouseDelta += OnSentMouseDelta;
            _remoteCursorPlane.Updated += OnCursorPlaneUpdated;
        }

        public void Stop()
        {
            Logger.LogFunction();
            _inputSender.SentMouseDelta -= OnSentMouseDelta;
            _remoteCursorPlane.Updated -= OnCursorPlaneUpdated;
            _algorithm = null;            
        }

        private void OnSentMouseDelta(int dx, int dy)
        {
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"dx={dx}, dy={dy}");
            }

            if (dx == 0 && dy == 0)
            {
                return;
            }

            if (_algorithm == null)
            {
                Logger.Error("Invalid algorithm");
                return;
            }

            double logicalDx, logicalDy;
            _algorithm.CalcLogicalDelta(dx, dy, out logicalDx, out logicalDy);
            Point currentLogicalPos = RemoteLogicalPos ?? new Point(_logicalRect.Right / 2, _logicalRect.Bottom / 2);
            // Clamping leaves a delta that pushes past a side sitting exactly on that side, which
            // the edge checks below then treat as reaching it.
            Point newLogicalPos = GetPointInBounds(currentLogicalPos.X + logicalDx, currentLogicalPos.Y + logicalDy);

            // no change in cursor position
            if (RemoteLogicalPos != null && currentLogicalPos == newLogicalPos)
            {
                // A known position that did not move is dropped here, for example when the cursor
                // keeps pushing against a side it is already clamped to; an unknown position is
                // always recorded.
                return;
            }

            RemoteLogicalPos = newLogicalPos;
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"moved delta ({logicalDx},{logicalDy}) to logical ({newLogicalPos.X},{newLogicalPos.Y})");
            }

            if (!_inputSender.SendingMouse)
            {
                // no need to check edges if the inputSender is not sending events anywhere
                return;
            }

            // The four checks are independent, so a position in a corner raises two events, for
            // example Left and then Top.
            if (newLogicalPos.X <= _logicalRect.Left)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log("Left edge reached");
                }
                EdgeReached?.Invoke(RectangleEdge.Left);
            }

            if (newLogicalPos.X >= _logicalRect.Right)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log("Right edge reached");
                }
                EdgeReached?.Invoke(RectangleEdge.Right);
            }

            if (newLogicalPos.Y <= _logicalRect.Top)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log("Top edge reached");
                }
                EdgeReached?.Invoke(RectangleEdge.Top);
            }

            if (newLogicalPos.Y >= _logicalRect.Bottom)
            {
                if (PassthroughConfig.DEBUG_COORDS)
                {
                    Logger.Log("Bottom edge reached");
                }
                EdgeReached?.Invoke(RectangleEdge.Bottom);
            }

        }
        
        /// <summary>
        /// Clamps each coordinate into the rectangle; for example, with a width of 100, x=-5
        /// becomes 0 and x=130 becomes 100.
        /// </summary>
        private Point GetPointInBounds(double x, double y)
        {
            return new Point(Math.Max(_logicalRect.Left, Math.Min(x, _logicalRect.Right)), 
                Math.Max(_logicalRect.Top, Math.Min(y, _logicalRect.Bottom)));
        }

        private Rect GetLogicalRect()
        {
            // The rectangle always starts at the origin, so Left and Top are 0 and Right and
            // Bottom equal the logical size.
            return new Rect(0, 0, _remoteCursorPlane.LogicalWidth, _remoteCursorPlane.LogicalHeight);
        }

        private void OnCursorPlaneUpdated()
        {
            Logger.LogFunction();
            // Start read the size only once, so it is rebuilt here; the known position is then
            // re-clamped in case the plane shrank.
            _logicalRect = GetLogicalRect();
            if (RemoteLogicalPos != null)
            {
                Logger.Log($"Existing position ({RemoteLogicalPos.Value.X},{RemoteLogicalPos.Value.Y})");
                RemoteLogicalPos = GetPointInBounds(RemoteLogicalPos.Value.X, RemoteLogicalPos.Value.Y);
                Logger.Log($"New position ({RemoteLogicalPos.Value.X},{RemoteLogicalPos.Value.Y})");
            }
        }
    }
}
