/*
 * Forwards locally captured mouse and keyboard input to a remote device through a HID report
 * provider, which is created by Start and released by Stop. Init records the OS mode and the
 * wakeup period before Start. StartSendingMouse and StartSendingKeyboard subscribe handlers to the
 * capturer and block local input through the hooks; the Stop methods undo this. Every forwarded
 * event restarts an optional wakeup timer. When the timer fires while mouse or keyboard is not
 * being sent, the remote pointer is nudged so the device does not lock. The process and thread
 * priority switch between an active pair and a default pair, depending on whether anything is
 * being sent.
 */
using Brimerix.UiCommon;
using System;
using static Brimerix.Bluetooth.Threading.BtThreading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using static Brimerix.Win32.WinFunctions;
using System.Threading;
using System.Timers;
using Brimerix.InputWrapper;
using Brimerix.Swig.input;

namespace Brimerix.Input
{
    public class InputSender : IInputSender
    {
        private readonly IInputCapturer _capturer;
        private readonly IRemoteDeviceEntities _deviceEntities;
        private readonly Win32.Hooks.IMouseHook _mouseHook;
        private readonly Win32.Hooks.IKeyboardHook _keyboardHook;
        private readonly MouseMoveModifier _mouseModifier;
        private readonly Win32.IWindowsApi _windowsApi;
        /// <summary>
        /// Starts at 3 and is overwritten in the constructor with the system's wheel scroll-lines
        /// setting; it is the bound for clamping wheel deltas.
        /// </summary>
        private readonly UInt32 _scrollLines = 3;
        /// <summary>
        /// Non-null means started; Started and the null checks before each send rely on this.
        /// </summary>
        private IHIDReportProvider _reportProvider = null;
        private readonly ScanCodeConverter _scanCodeConverter;
        private System.Timers.Timer _wakeupTimer = null;
        private bool _sendingMouse;
        private bool _sendingKeyboard;
        private bool _isIos;
        private int _wakeupTimeout;
        /// <summary>
        /// Both the default and active priorities start as the values current at construction, so
        /// priority changes have no effect until SetPriorities supplies active values.
        /// </summary>
        private ProcessPriorityClass _processDefaultPriority = Process.GetCurrentProcess().PriorityClass;
        private ThreadPriority _threadDefaultPriority = Thread.CurrentThread.Priority;
        private ProcessPriorityClass _processActivePriority = Process.GetCurrentProcess().PriorityClass;
        private ThreadPriority _threadActivePriority = Thread.CurrentThread.Priority;

        public event Action<int, int> SentMouseDelta;
        public event Action<bool> SendingMouseChanged;
        public event Action<bool> SendingKeyboardChanged;

        public bool Started
        {
            get => _reportProvider != null;
        }

        public InputSender(IInputCapturer capturer,
                           IRemoteDeviceEntities deviceEntities,
			               Win32.Hooks.IMouseHook mouseHook,
			               Win32.Hooks.IKeyboardHook keyboardHook,
                           Win32.IWindowsApi windowsApi,
                           MouseMoveModifier mouseModifier,
                           ScanCodeConverter scanCodeConverter)
        {
            _capturer = capturer;
            _deviceEntities = deviceEntities;
            _keyboardHook = keyboardHook;
            _mouseHook = mouseHook;
            _mouseModifier = mouseModifier;
            _windowsApi = windowsApi;
            _scanCodeConverter = scanCodeConverter;

            // If the query fails, the value 3 is kept and the Win32 error is only logged.
            if (!windowsApi.SystemParametersInfo(SPI_GETWHEELSCROLLLINES, ref _scrollLines))
            {
                Logger.Log($"SystemParametersInfo failed with error {Marshal.GetLastWin32Error()}");
            }
        }

        /// <summary>
        /// Has no effect once started. It must run before Start, because Start reads both
        /// _wakeupTimeout and _isIos.
        /// </summary>
        public void Init(bool isIos, int wakeupTimeout)
        {
            if (_reportProvider != null)
            {
                Logger.Log(level_enum.warning, "Already started");
                return;
            }

            _wakeupTimeout = wakeupTimeout;

            _isIos = isIos;
            _scanCodeConverter.SetOs(_isIos);
        }

        public bool Start()
        {
            if (_reportProvider != null)
            {
                Logger.Log(level_enum.warning, "Already started");
                return true;
            }

            // A timeout of zero or less creates no timer, so no wakeup nudges are ever sent. The
            // interval is in milliseconds, as System.Timers.Timer uses.
            if (_wakeupTimeout > 0)
            {
                // A retry after a failed start replaces the timer of the earlier try.
                _wakeupTimer?.Dispose();
                _wakeupTimer = new System.Timers.Timer(_wakeupTimeout);
                _wakeupTimer.Elapsed += WakeupTimer_Elapsed;
                WakeupTablet();
            }

            // The empty-string key matches the one Stop removes. A null provider returns false and
            // leaves Started false, so Start can be called again.
            _reportProvider = _deviceEntities.AddHidReportProvider(String.Empty, _isIos);
            return _reportProvider != null;
        }

        private void WakeupTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            WakeupTablet();
        }

        /// <summary>
        /// The move of +1 and then -1 leaves the remote pointer where it was. The timer is stopped
        /// before the nudge is posted and restarted after it, so the next tick counts from now.
        /// When both inputs are being sent, this method only logs.
        /// </summary>
        private void WakeupTablet()
        {
            Logger.Log($"SendingKeyboard={_sendingKeyboard}, SendingMouse={_sendingMouse}");
            if (!_sendingKeyboard || !_sendingMouse)
            {
                _wakeupTimer?.Stop();
                Logger.Log($"Moving mouse to prevent lock");
                Post(async () => { _reportProvider?.sendMouseMove(1, 0); _reportProvider?.sendMouseMove(-1, 0); });
                _wakeupTimer?.Start();
            }
            else
            {
                Logger.Log("Both mouse and keyboard are on the tablet, so do not prevent sleep");
            }
        }

        /// <summary>
        /// Sending stops before the provider is removed, so the hooks stop blocking and the
        /// capturer handlers are detached while the provider still exists. The timer is then
        /// disposed, and a later Start creates a new one.
        /// </summary>
        public void Stop()
        {
            StopSendingKeyboard();
            StopSendingMouse();
            _deviceEntities.RemoveHidReportProvider(String.Empty);
            _reportProvider = null;
            _wakeupTimer?.Stop();
            _wakeupTimer?.Dispose();
            _wakeupTimer = null;
        }

        /// <summary>
        /// The setter raises SendingMouseChanged only on a real change, so repeated starts or stops
        /// emit no duplicate events.
        /// </summary>
        public bool SendingMouse
        {
            get => _sendingMouse;
            private set
            {
                if (_sendingMouse != value)
                {
                    _sendingMouse = value;
                    SendingMouseChanged?.Invoke(value);
                }
            }
        }

        public bool SendingKeyboard
        {
            get => _sendingKeyboard;
            private set
            {
                if (_sendingKeyboard != value)
                {
                    _sendingKeyboard = value;
                    SendingKeyboardChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Returns false when Start has not produced a provider, and true without changes when the
        /// mouse is already being sent.
        /// </summary>
        public bool StartSendingMouse()
        {
            Logger.LogFunction();
            if (SendingMouse)
            {
                Logger.Log(level_enum.warning, "Already sending mouse");
                return true;
            }

            if (_reportProvider == null)
            {
                // sender was not initiated
                Logger.Log(level_enum.error, "Failed to get report provider");
                return false;
            }

            ResetWakeupTimer();
            // The flag is set before AdjustProcessThreadPriority runs, which reads it to choose
            // the active priorities.
            SendingMouse = true;
            _mouseHook.BlockInput = true;
            RegisterToCapturingMouse();
            AdjustProcessThreadPriority();
            return true;
        }

        /// <summary>
        /// Leaves the report provider in place; only Stop releases it.
        /// </summary>
        public void StopSendingMouse()
        {
            Logger.Log($"Edge={_capturer.Edge}");
            if (!SendingMouse)
            {
                Logger.Log("Already not sending mouse");
                return;
            }

            UnregisterFromCapturingMouse();
            SendingMouse = false;
            _mouseHook.BlockInput = false;
            AdjustProcessThreadPriority();
        }

        /// <summary>
        /// Follows the same rules as StartSendingMouse, but does not restart the wakeup timer.
        /// </summary>
        public bool StartSendingKeyboard()
        {
            Logger.LogFunction();
            if (SendingKeyboard)
            {
                Logger.Log("Already sending keyboard");
                return true;
            }

            if (_reportProvider == null)
            {
                // sender was not initiated
                Logger.Log(level_enum.error, "Failed to get report provider");
                return false;
            }
            RegisterToCapturingKeyboard();
            SendingKeyboard = true;
            _keyboardHook.BlockInput = true;
            AdjustProcessThreadPriority();
            return true;
        }

        public void StopSendingKeyboard()
        {
            Logger.LogFunction();
            if (!SendingKeyboard)
            {
                Logger.Log("Already not sending keyboard");
                return;
            }

            UnregisterFromCapturingKeyboard();
            SendingKeyboard = false;
            _keyboardHook.BlockInput = false;
            AdjustProcessThreadPriority();
        }

        /// <summary>
        /// SentMouseDelta is raised even when there is no provider, so listeners see the delta
        /// whether or not it was sent.
        /// </summary>
        public void SendRawMove(int dx, int dy)
        {
            if (PassthroughConfig.DEBUG_COORDS)
            {
                Logger.Log($"dx={dx},dy={dy}");
            }

            _reportProvider?.sendMouseMove(dx, dy);
            SentMouseDelta?.Invoke(dx, dy);
        }

        #region Message handling from shell

        private void RegisterToCapturingMouse()
        {
            Logger.LogFunction();
            _capturer.RelativeMouseMove += Capturer_RelativeMouseMove;
            _capturer.MouseLeftClickDown += Capturer_MouseLeftClickDown;
            _capturer.MouseLeftClickUp += Capturer_MouseLeftClickUp;
            _capturer.MouseRightClickDown += Capturer_MouseRightClickDown;
            _capturer.MouseRightClickUp += Capturer_MouseRightClickUp;
            _capturer.MouseWheel += Capturer_MouseWheel;
        }

        private void UnregisterFromCapturingMouse()
        {
            Logger.LogFunction();
            _capturer.RelativeMouseMove -= Capturer_RelativeMouseMove;
            _capturer.MouseLeftClickDown -= Capturer_MouseLeftClickDown;
            _capturer.MouseLeftClickUp -= Capturer_MouseLeftClickUp;
            _capturer.MouseRightClickDown -= Capturer_MouseRightClickDown;
            _capturer.MouseRightClickUp -= Capturer_MouseRightClickUp;
            _capturer.MouseWheel -= Capturer_MouseWheel;
        }

        private void RegisterToCapturingKeyboard()
        {
            _capturer.KeyDown += Capturer_KeyDown;
            _capturer.KeyUp += Capturer_KeyUp;
            _capturer.ShortcutActivated += Capturer_ShortcutActivated;
        }

         private void UnregisterFromCapturingKeyboard()
        {
            _capturer.KeyDown -= Capturer_KeyDown;
            _capturer.KeyUp -= Capturer_KeyUp;
            _capturer.ShortcutActivated -= Capturer_ShortcutActivated;
        }

        /// <summary>
        /// Stopping and then starting makes the timer count its full interval again from now;
        /// without a timer this does nothing.
        /// </summary>
        void ResetWakeupTimer()
        {
            _wakeupTimer?.Stop();
            _wakeupTimer?.Start();
        }

        private void Capturer_RelativeMouseMove(int x, int y)
        {
            // Each captured move is reshaped by the MouseMoveModifier before it is sent.
            _mouseModifier.Modify(x, y, out int dx, out int dy);
            SendRawMove(dx, dy);
            ResetWakeupTimer();
        }

        private void Capturer_MouseLeftClickDown()
        {
            _reportProvider?.sendMouseLeftClick(true);
            ResetWakeupTimer();
        }

        private void Capturer_MouseLeftClickUp()
        {
            _reportProvider?.sendMouseLeftClick(false);
            ResetWakeupTimer();
        }

        private void Capturer_MouseRightClickDown()
        {
            _reportProvider?.sendMouseRightClick(true);
            ResetWakeupTimer();
        }

        private void Capturer_MouseRightClickUp()
        {
            _reportProvider?.sendMouseRightClick(false);
            ResetWakeupTimer();
        }

        // send the wheel indication (normalized)
        private void Capturer_MouseWheel(int x, int y, int delta)
        {
            // With 3 lines, a delta of 120 becomes 3, -120 becomes -3, and 2 stays 2.
            int lines = (int)_scrollLines;
            // the driver requires normalization of the amount of the mouse
            // scroll to [-lines..lines]
            int normalizedDelta = delta > lines ? lines :
                                    delta < -lines ? -lines : delta;

            Logger.Log(level_enum.debug, $"Mouse wheel {delta}, normalized = {normalizedDelta}");

            // reverse mouse wheel direction when in iOs mode
            normalizedDelta = _isIos ? -normalizedDelta : normalizedDelta;
            _reportProvider?.sendMouseScroll(normalizedDelta);

            ResetWakeupTimer();
        }

        private void Capturer_KeyDown(uint scanCode, uint vkCode)
        {
            // The scan code sent is the converter's result for the virtual-key and scan code pair,
            // using the OS mode set in Init.
            scanCode = _scanCodeConverter.Convert(vkCode, scanCode);
            _reportProvider?.sendKey((int)scanCode, true);
            ResetWakeupTimer();
        }

        private void Capturer_KeyUp(uint scanCode, uint vkCode)
        {
            scanCode = _scanCodeConverter.Convert(vkCode, scanCode);
            _reportProvider?.sendKey((int)scanCode, false);
            ResetWakeupTimer();
        }

        /// <summary>
        /// The shortcut ends only keyboard forwarding; mouse forwarding goes on.
        /// </summary>
        private void Capturer_ShortcutActivated()
        {
            StopSendingKeyboard();
        }

        /// <summary>
        /// Uses the active pair when either input is being sent, otherwise the default pair. The
        /// thread priority is applied to whichever thread calls this.
        /// </summary>
        private void AdjustProcessThreadPriority()
        {
            ProcessPriorityClass processPriority =
                _sendingKeyboard || _sendingMouse ? _processActivePriority : _processDefaultPriority;
            ThreadPriority threadPriority =
                _sendingKeyboard || _sendingMouse ? _threadActivePriority : _threadDefaultPriority;
            Process.GetCurrentProcess().PriorityClass = processPriority;
            System.Threading.Thread.CurrentThread.Priority = threadPriority;
            Logger.Log($"Now process priority={processPriority}, and thread priority={threadPriority}");
        }

        #endregion

        /// <summary>
        /// The defaults are taken from the priorities current at this call, and the new values are
        /// applied at once.
        /// </summary>
        public void SetPriorities(ProcessPriorityClass processPriority, ThreadPriority threadPriority)
        {
            _processDefaultPriority = Process.GetCurrentProcess().PriorityClass;
            _threadDefaultPriority = Thread.CurrentThread.Priority;
            _processActivePriority = processPriority;
            _threadActivePriority = threadPriority;
            Logger.Log($"When active: Process priority={processPriority}, and thread priority={threadPriority}");
            AdjustProcessThreadPriority();
        }
    }
}
