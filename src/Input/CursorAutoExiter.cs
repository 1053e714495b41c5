/*
 * Sends the cursor back to the local PC when either the remote cursor reaches the configured
 * remote edge or the capture shortcut fires. Start records the edge and subscribes both handlers,
 * and Stop removes them.
 */
using Brimerix.Geometry;
using Brimerix.UiCommon;

namespace Brimerix.Input
{
    public class CursorAutoExiter
    {
        private readonly RemoteCursorPositionAnalyzer _remoteCursorPositionAnalyzer;
        private readonly IMouseTransitioner _mouseTransitioner;
        private readonly IInputCapturer _inputCapturer;
        private RectangleEdge _remoteEdge;

        public CursorAutoExiter(RemoteCursorPositionAnalyzer remoteCursorPositionAnalyzer, IMouseTransitioner mouseTransitioner,
            IInputCapturer inputCapturer)
        {
            Logger.LogFunction();
            _remoteCursorPositionAnalyzer = remoteCursorPositionAnalyzer;
            _mouseTransitioner = mouseTransitioner;
            _inputCapturer = inputCapturer;
        }

        public void Start(RectangleEdge remoteEdge)
        {
            Logger.Log($"edge={remoteEdge}");
            _remoteEdge = remoteEdge;
            // The subscriptions are not deduplicated, so every Start call needs a matching Stop.
            _remoteCursorPositionAnalyzer.EdgeReached += OnEdgeReached;
            _inputCapturer.ShortcutActivated += OnShortcutActivated;
        }

        public void Stop()
        {
            Logger.LogFunction();
            _remoteCursorPositionAnalyzer.EdgeReached -= OnEdgeReached;
            _inputCapturer.ShortcutActivated -= OnShortcutActivated;
        }

        private void OnEdgeReached(RectangleEdge edge)
        {
            // The edges are compared as bit flags, so a reported value that combines several edges
            // matches if any of them is the remote edge.
            if ((edge & _remoteEdge) != 0)
            {
                Logger.Log($"{_remoteEdge} edge reached, moving mouse to PC");
                // Passing null leaves TransitionToLocal to derive the exit point from the
                // analyzer's last remote position.
                _mouseTransitioner.TransitionToLocal(null);
            }
        }

        private void OnShortcutActivated()
        {
            Logger.LogFunction();
            _mouseTransitioner.TransitionToLocal(null);
        }
    }
}
