/*
 * Watches captured mouse input to decide when the pointer should pass to the neighbouring screen
 * and when keyboard input should follow it. Absolute PC positions from the capturer are
 * remembered. Each relative move is added to the last position to test whether the pointer would
 * cross the capture edge of the neighbour's ScreenRectangle; if so, the mouse transitioner is
 * asked to go remote with a normalised entry point. Mouse button presses toggle keyboard
 * forwarding on the sender. All of this runs in capturer event handlers subscribed in the
 * constructor.
 */
using Brimerix.Geometry;
using Brimerix.UiCommon;

namespace Brimerix.Input
{
    public class InputFocusAnalyzer
    {
        private readonly IInputCapturer _capturer;
        private readonly IInputSender _sender;
        private readonly INeighboringScreen _screen;
        private readonly IMouseTransitioner _mouseTransitioner;
        /// <summary>
        /// Last absolute position from PcMousePosChanged. Relative moves do not update it, so each
        /// move is tested against the latest reported position.
        /// </summary>
        private int _lastX;
        private int _lastY;

        public InputFocusAnalyzer(IInputCapturer capturer, IInputSender sender, INeighboringScreen screen, IMouseTransitioner mouseTransitioner)
        {
            _capturer = capturer;
            _capturer.PcMousePosChanged += Capturer_PcMousePosChanged;
            _capturer.RelativeMouseMove += Capturer_RelativeMouseMove;
            // Left, right and middle presses all share one handler, so any button toggles keyboard
            // forwarding.
            _capturer.MouseLeftClickDown += Capturer_MouseClickDown;
            _capturer.MouseRightClickDown += Capturer_MouseClickDown;
            _capturer.MouseMiddleClickDown += Capturer_MouseClickDown;
            _sender = sender;
            _screen = screen;
            _mouseTransitioner = mouseTransitioner;
        }

        private void Capturer_PcMousePosChanged(int x, int y)
        {
            _lastX = x;
            _lastY = y;
        }

        private void Capturer_RelativeMouseMove(int x, int y)
        {
            // Nothing is tested until the sender has started, and no exit test runs while it is
            // already sending mouse.
            if (_sender.Started)
            {
                if (!_sender.SendingMouse)
                {
                    // check if a mouse exit event
                    bool exit = false;
                    int currentX = _lastX + x;
                    int currentY = _lastY + y;
                    double exitPositionX = 0;
                    double exitPositionY = 0;
                    // Only the edge the capturer was started with is tested; any other value
                    // leaves exit false.
                    switch (_capturer.Edge)
                    {
                        case RectangleEdge.Right:
                            // With a ScreenRectangle of Left 0, Top 0, Right 1920, Bottom 1080, a
                            // last position of (1919, 540) and a move of (3, 0), current is (1922,
                            // 540), so exit is true and the position is (1, 0.5). The comparisons
                            // are strict, so y equal to Top or Bottom never exits.
                            exit = ((currentX > _screen.ScreenRectangle.Right) &&
                                (currentY > _screen.ScreenRectangle.Top) &&
                                (currentY < _screen.ScreenRectangle.Bottom));
                            // The crossed axis is pinned to 1 for Right and Bottom and to 0 for
                            // Left and Top; the other axis is a fraction along the edge.
                            exitPositionX = 1;
                            // Entry point as a fraction along the edge from the screen's Top, e.g.
                            // y 540 on a 1080-high screen at 0 gives 0.5.
                            exitPositionY = (float)(currentY - _screen.ScreenRectangle.Top) / _screen.ScreenRectangle.Height;
                            break;
                        case RectangleEdge.Left:
                            exit = ((currentX < _screen.ScreenRectangle.Left) &&
                                (currentY > _screen.ScreenRectangle.Top) &&
                                (currentY < _screen.ScreenRectangle.Bottom));
                            exitPositionX = 0;
                            exitPositionY = (float)(currentY - _screen.ScreenRectangle.Top) / _screen.ScreenRectangle.Height;
                            break;
                        case RectangleEdge.Bottom:
                            exit = ((currentY > _screen.ScreenRectangle.Bottom) &&
                                (currentX > _screen.ScreenRectangle.Left) &&
                                (currentX < _screen.ScreenRectangle.Right));
                            // For horizontal edges the fraction runs from Left over Width; for
                            // example, x 480 on a 1920-wide screen at 0 gives 0.25.
                            exitPositionX = (float)(currentX - _screen.ScreenRectangle.Left) / _screen.ScreenRectangle.Width;
                            exitPositionY = 1;
                            break;
                        case RectangleEdge.Top:
                            exit = ((currentY < _screen.ScreenRectangle.Top) &&
                                (currentX > _screen.ScreenRectangle.Left) &&
                                (currentX < _screen.ScreenRectangle.Right));
                            exitPositionX = (float)(currentX - _screen.ScreenRectangle.Left) / _screen.ScreenRectangle.Width;
                            exitPositionY = 0;
                            break;
                    }
                    if (exit)
                    {
                        // Only a true result is logged as the start of sending; a false one logs a
                        // warning and changes nothing here.
                        if (_mouseTransitioner.TransitionToRemote(exitPositionX, exitPositionY))
                        {
                            Logger.Log(
                                $"started sending mouse. Edge={_capturer.Edge} _last=({_lastX},{_lastY}), " +
                                $"now=({_lastX + x},{_lastY + y}), " +
                                $"exitPosition=({exitPositionX},{exitPositionY}), " +
                                $"Screen rect that determines when to start sending={_screen.ScreenRectangle}");
                        }
                        else
                        {
                            Logger.Log(level_enum.warning, "Failed to start sending mouse");
                        }
                    }
                }
            }
        }

        private void Capturer_MouseClickDown()
        {
            // A press while the mouse is remote but the keyboard is not starts keyboard
            // forwarding. A press while the mouse is local but the keyboard is still remote stops
            // it. Any other combination does nothing.
            if (_sender.SendingMouse && !_sender.SendingKeyboard)
            {
                if (_sender.StartSendingKeyboard())
                {
                    Logger.Log("started sending keyboard");
                }
                else
                {
                    Logger.Log(level_enum.warning, "Failed to start sending keyboard");
                }
            }
            else if (!_sender.SendingMouse && _sender.SendingKeyboard)
            {
                _sender.StopSendingKeyboard();
                Logger.Log("stopped sending keyboard");
            }
        }
    }
}
