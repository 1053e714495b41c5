/*
 * Moves the pointer between the local screen and a remote pointer driven only by raw relative
 * moves. TransitionToRemote locks and hides the local cursor, steers the remote pointer to the
 * spot matching where it left the PC, and starts mouse forwarding. TransitionToLocal stops
 * forwarding, maps the remote exit point onto the neighboring screen's edge, and restores the
 * local cursor. When a reversed algorithm is set, TransitionToLocal also pushes the remote pointer
 * against its edge. _mouseAtRemote makes repeated calls in the same direction return early. The
 * normalized exit point saved by TransitionToLocal is what the next single-move entry is computed
 * from.
 */
using Brimerix.Geometry;
using Brimerix.UiCommon;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Brimerix.Input
{
    public class MouseTransitioner : IMouseTransitioner
    {
        /// <summary>
        /// This is the tolerance handed to the reversed algorithm when it plans moves to the entry
        /// point.
        /// </summary>
        private const int TRANSITION_ERROR_MARGIN = 5;

        private readonly ICursorHandler _cursorHandler;
        private readonly RemoteCursorPlane _remoteCursorPlane;
        private readonly INeighboringScreen _neighboringScreen;
        private readonly IInputSender _inputSender;
        private readonly RemoteCursorPositionAnalyzer _remoteCursorPositionAnalyzer;
        /// <summary>
        /// When this is null, entry uses one computed relative move and no edge push happens on
        /// exit.
        /// </summary>
        private SampledCursorReversedAlgorithm _reversedAlgorithm = null;
        /// <summary>
        /// This is true from a TransitionToRemote that starts forwarding until the next
        /// TransitionToLocal.
        /// </summary>
        private bool _mouseAtRemote;
        /// <summary>
        /// These hold the point where the pointer last left the remote, normalized to 0..1 per
        /// axis, with the edge axis pinned to 0 or 1. Both stay 0 until the first
        /// TransitionToLocal.
        /// </summary>
        private double _lastNormalizedRemoteCoordinateX;
        private double _lastNormalizedRemoteCoordinateY;
        
        // The edge of the transition on the current screen
        public RectangleEdge LocalEdge { get; set; }

        // The transition edge at the remote
        public RectangleEdge? RemoteEdge { get; set; }


        public MouseTransitioner(ICursorHandler cursorHandler, RemoteCursorPlane remoteCursorPlane, INeighboringScreen neighboringScreen,
            IInputSender inputSender, RemoteCursorPositionAnalyzer remoteCursorPositionAnalyzer)
        {
            this._cursorHandler = cursorHandler;
            this._remoteCursorPlane = remoteCursorPlane;
            this._inputSender = inputSender;
            this._remoteCursorPositionAnalyzer = remoteCursorPositionAnalyzer;
            this._neighboringScreen = neighboringScreen;
        }

        public void SetAlgorithm(SampledCursorReversedAlgorithm algorithm)
        {
            _reversedAlgorithm = algorithm;
        }

        public bool AllowTransitionToRemote()
        {
            return _inputSender.Start();
        }

        public bool TransitionToRemote(double normalizedExitXPos, double normalizedExitYPos)
        {
            Logger.Log($"normalizedX={normalizedExitXPos}, normalizedY={normalizedExitYPos}");
            if (_mouseAtRemote)
            {
                Logger.Log("already at remote");
                return true;
            }

            // The flag is set before moves are sent and is reset below if forwarding fails to
            // start.
            _mouseAtRemote = true;

            // The local cursor is locked and hidden before the remote pointer is steered, and the
            // failure path undoes both.
            _cursorHandler.Lock();
            _cursorHandler.Hide();
            SendMouseToEntryPosition(normalizedExitXPos, normalizedExitYPos);
            if (_inputSender.StartSendingMouse())
            {
                return true;
            }

            // Sending did not start, so the PC keeps the cursor and the next crossing tries again.
            _mouseAtRemote = false;
            _cursorHandler.Unlock();
            _cursorHandler.Show();
            return false;
        }

        public void TransitionToLocal(double? normalizedCoordinate)
        {
            Logger.Log($"normalized coordinate={normalizedCoordinate}, remoteEdge={RemoteEdge}");

            if (!_mouseAtRemote)
            {
                Logger.Log("already at local");
                return;
            }

            _mouseAtRemote = false;
            _inputSender.StopSendingMouse();

            int? clippedExitXCoordinate = null;
            int? clippedExitYCoordinate = null;

            // For an auto exit, the coordinate along the edge is the remote position divided by
            // the plane's logical size. For example, with a Left edge, Y=300 on a 600-high plane
            // gives 0.5. If the analyzer has no position, the coordinate stays null.
            if (!normalizedCoordinate.HasValue && RemoteEdge.HasValue && _remoteCursorPositionAnalyzer.RemoteLogicalPos.HasValue) // Mouse auto exit
            {
                Point remoteCoor = _remoteCursorPositionAnalyzer.RemoteLogicalPos.Value;
                Logger.Log($"Using current remote position ({remoteCoor}) to get exit point");
                if (RemoteEdge == RectangleEdge.Left || RemoteEdge == RectangleEdge.Right)
                {
                    normalizedCoordinate = remoteCoor.Y / _remoteCursorPlane.LogicalHeight;
                }
                else
                {
                    normalizedCoordinate = remoteCoor.X / _remoteCursorPlane.LogicalWidth;
                }
            }

            // When there is no normalized coordinate, int.MinValue is passed unchanged to
            // ClipCoordinate.
            int coordinate = int.MinValue;
            if (RemoteEdge == RectangleEdge.Left || RemoteEdge == RectangleEdge.Right)
            {
                // The exit point is recorded for the next entry, with the edge axis pinned to 0
                // for Left or 1 for Right and the other axis taking the coordinate, or 0 if there
                // is none.
                _lastNormalizedRemoteCoordinateX = RemoteEdge == RectangleEdge.Left ? 0 : 1;
                _lastNormalizedRemoteCoordinateY = normalizedCoordinate.GetValueOrDefault();

                if (normalizedCoordinate.HasValue)
                {
                    int height = _neighboringScreen.ScreenRectangle.Height;
                    // For example, 0.5 on a 1080-high neighboring screen gives 540. The cast
                    // truncates toward zero.
                    coordinate = (int)(normalizedCoordinate.Value * height);
                }

                // Only the axis along the edge gets a value here, and the other axis is passed to
                // SetPos as null.
                clippedExitYCoordinate = _cursorHandler.ClipCoordinate(LocalEdge, coordinate);
            }
            else
            {
                _lastNormalizedRemoteCoordinateX = normalizedCoordinate.GetValueOrDefault();
                _lastNormalizedRemoteCoordinateY = RemoteEdge == RectangleEdge.Top ? 0 : 1;

                if (normalizedCoordinate.HasValue)
                {
                    int width = _neighboringScreen.ScreenRectangle.Width;
                    coordinate = (int)(normalizedCoordinate.Value * width);
                }

                clippedExitXCoordinate = _cursorHandler.ClipCoordinate(LocalEdge, coordinate);
            }

            Logger.Log($"normalized coordinate={normalizedCoordinate}, coordinate={coordinate}, clipped=({clippedExitXCoordinate}, {clippedExitYCoordinate})" +
                $"lastNormalized=({_lastNormalizedRemoteCoordinateX}, {_lastNormalizedRemoteCoordinateY})");

            // This reverses the lock and hide done in TransitionToRemote, placing the cursor
            // between the two steps.
            _cursorHandler.Unlock();
            _cursorHandler.SetPos(clippedExitXCoordinate, clippedExitYCoordinate);
            _cursorHandler.Show();

            if (_reversedAlgorithm != null)
            {
                SendMouseToEdge();
            }
        }

        private void SendMouseToEntryPosition(double normalizedExitXPos, double normalizedExitYPos)
        {
            double exitXPos;
            double exitYPos;
            RectangleEdge exitEdge;

            // A null RemoteEdge falls to the Bottom case. For example, with a Right edge,
            // normalized Y 0.25 and an 800x600 plane, the entry point is (800, 150). exitEdge is a
            // flag pair passed only to the reversed algorithm.
            switch (RemoteEdge)
            {
                case RectangleEdge.Left:
                    exitXPos = 0;
                    exitYPos = normalizedExitYPos * _remoteCursorPlane.LogicalHeight;
                    exitEdge = RectangleEdge.Left | RectangleEdge.Bottom;
                    break;
                case RectangleEdge.Right:
                    exitXPos = _remoteCursorPlane.LogicalWidth;
                    exitYPos = normalizedExitYPos * _remoteCursorPlane.LogicalHeight;
                    exitEdge = RectangleEdge.Right | RectangleEdge.Bottom;
                    break;
                case RectangleEdge.Top:
                    exitXPos = normalizedExitXPos * _remoteCursorPlane.LogicalWidth;
                    exitYPos = 0;
                    exitEdge = RectangleEdge.Left | RectangleEdge.Top;
                    break;
                default:
                    exitXPos = normalizedExitXPos * _remoteCursorPlane.LogicalWidth;
                    exitYPos = _remoteCursorPlane.LogicalHeight;
                    exitEdge = RectangleEdge.Left | RectangleEdge.Bottom;
                    break;
            }

            Logger.Log($"Move to ({exitXPos}, {exitYPos}) on the tablet");

            List<SampledCursorReversedAlgorithm.MoveDesc> moveDescs;
            // The algorithm plans from the analyzer's current remote position, while the single
            // move instead assumes the pointer sits where TransitionToLocal last recorded it.
            if (_reversedAlgorithm == null)
            {
                // Try a single move
                moveDescs = new List<SampledCursorReversedAlgorithm.MoveDesc>() { CalculateRequiredMove(exitXPos, exitYPos) };
            }
            else
            {
                moveDescs = _reversedAlgorithm.CalculateRequiredMoves(
                    _remoteCursorPositionAnalyzer.RemoteLogicalPos,
                    new Point(exitXPos, exitYPos),
                    exitEdge,
                    TRANSITION_ERROR_MARGIN);
            }

            SendMoves(moveDescs);
        }

        private SampledCursorReversedAlgorithm.MoveDesc CalculateRequiredMove(double logicalDestX, double logicalDestY)
        {
            // The absolute destination is turned into one relative move. The edge axis becomes a
            // full plane length toward that edge, and the other axis subtracts the recorded exit
            // point. For example, with a Left edge, destination (0, 300), an 800x600 plane and a
            // last Y of 0.25, the move is dx=-800 and dy=300-150=150.
            int dx = (int)logicalDestX;
            int dy = (int)logicalDestY;

            // Treat left/right as now at left/right-extreme and top/down as at top/bottom-extreme
            if (RemoteEdge == RectangleEdge.Left || RemoteEdge == RectangleEdge.Right)
            {
                dx = (RemoteEdge == RectangleEdge.Left ? -1 : 1) * _remoteCursorPlane.LogicalWidth;
                dy -= (int)(_lastNormalizedRemoteCoordinateY * _remoteCursorPlane.LogicalHeight);
            }
            else
            {
                dx -= (int)(_lastNormalizedRemoteCoordinateX * _remoteCursorPlane.LogicalWidth);
                dy = (RemoteEdge == RectangleEdge.Top ? -1 : 1) * _remoteCursorPlane.LogicalHeight;
            }
            
            Logger.Log($"One relative move of ({dx}, {dy})");

            return new SampledCursorReversedAlgorithm.MoveDesc()
            {
                Dx = dx,
                Dy = dy
            };
        }

        private void SendMouseToEdge()
        {
            SampledCursorReversedAlgorithm.MoveDesc moveDesc;

            switch (RemoteEdge)
            {
                case RectangleEdge.Left:
                    moveDesc = new SampledCursorReversedAlgorithm.MoveDesc() { Dx = -PassthroughConfig.MAX_HID_DELTA, Dy = 0 };
                    break;
                case RectangleEdge.Right:
                    moveDesc = new SampledCursorReversedAlgorithm.MoveDesc() { Dx = PassthroughConfig.MAX_HID_DELTA, Dy = 0};
                    break;
                case RectangleEdge.Top:
                    moveDesc = new SampledCursorReversedAlgorithm.MoveDesc() { Dx = 0, Dy = -PassthroughConfig.MAX_HID_DELTA };
                    break;
                default:
                    moveDesc = new SampledCursorReversedAlgorithm.MoveDesc() { Dx = 0, Dy = PassthroughConfig.MAX_HID_DELTA};
                    break;
            }

            List<SampledCursorReversedAlgorithm.MoveDesc> moveDescs = new List<SampledCursorReversedAlgorithm.MoveDesc>();
            // The algorithm sets the jump count, and each jump is the maximum HID delta (0x7FFF)
            // toward the remote edge.
            for(int i = 0; i < _reversedAlgorithm.GetMaxJumpsForWholeScreen(); i++)
            {
                moveDescs.Add(moveDesc);
            }
            SendMoves(moveDescs);
        }

        private void SendMoves(List<SampledCursorReversedAlgorithm.MoveDesc> moves)
        {
            // The moves are sent in order on the calling thread, so each positive DelayAfter
            // blocks the caller via Thread.Sleep before the next move.
            moves.ForEach(move =>
            {
                _inputSender.SendRawMove(move.Dx, move.Dy);
                if (move.DelayAfter > 0)
                {
                    Thread.Sleep(move.DelayAfter);
                }
            });
        }
    }
}
