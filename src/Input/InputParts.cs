using Brimerix.InputWrapper;
using Brimerix.Ipc;
using Brimerix.Swig.bluetooth;
using Brimerix.Win32;
using Brimerix.Win32.Hooks;

namespace Brimerix.Input
{
    /// <summary>
    /// The program's input classes, joined as the program runs them; the start hands in the
    /// Windows API, the capturing window and the hooks.
    /// </summary>
    public class InputParts
    {
        public InputParts(IWindowsApi windowsApi, ICapturingWindow window, INeighboringScreen screen, IMouseHook mouseHook, IKeyboardHook keyboardHook)
        {
            Capturer = new InputCapturer(window, mouseHook, keyboardHook);
            DeviceEntities = new RemoteDeviceEntities();
            MouseModifier = new MouseMoveModifier();
            Sender = new InputSender(Capturer, DeviceEntities, mouseHook, keyboardHook, windowsApi, MouseModifier, new ScanCodeConverter());
            CursorPlane = new RemoteCursorPlane();
            PositionAnalyzer = new RemoteCursorPositionAnalyzer(Sender, CursorPlane);
            var cursorHandler = new CursorHandler(window, screen, windowsApi);
            Transitioner = new MouseTransitioner(cursorHandler, CursorPlane, screen, Sender, PositionAnalyzer);
            AutoExiter = new CursorAutoExiter(PositionAnalyzer, Transitioner, Capturer);
            // It keeps itself alive through the capturer's events.
            new InputFocusAnalyzer(Capturer, Sender, screen, Transitioner);
        }

        /// <summary>
        /// Lets the companion app steer these classes through the pipe.
        /// </summary>
        public void Serve(IIpcConnectableDuplexPipe pipe, BluetoothPeerManager btPeerManager)
        {
            new InputCapturerProxy(pipe, Capturer, Sender, Transitioner, AutoExiter);
            new InputSenderProxy(pipe, Sender, Transitioner);
            new CursorAnalyzerProxy(pipe, PositionAnalyzer, MouseModifier, CursorPlane, Transitioner);
            new DriverIpcHandler(pipe, btPeerManager);
        }

        public InputCapturer Capturer { get; }
        public RemoteDeviceEntities DeviceEntities { get; }
        public MouseMoveModifier MouseModifier { get; }
        public InputSender Sender { get; }
        public RemoteCursorPlane CursorPlane { get; }
        public RemoteCursorPositionAnalyzer PositionAnalyzer { get; }
        public MouseTransitioner Transitioner { get; }
        public CursorAutoExiter AutoExiter { get; }
    }
}
