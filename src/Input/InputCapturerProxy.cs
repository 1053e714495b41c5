/*
 * Receives named function calls over an app-service pipe and turns them into calls on the input
 * capturer, the input sender, the mouse transitioner and the cursor auto-exiter. HandleMessageImpl
 * reads the "function" string and unpacks each argument from a nested ValueSet under "paramN",
 * with its payload under "value". It then runs the work inside delegates handed to
 * BtThreading.PostAsync and awaits them. Only StartCapturing writes a reply, a "result" of 0 or
 * -1. A lost pipe connection runs the same stop sequence as an explicit StopCapturing request.
 */
using Brimerix.Bluetooth.Threading;
using Brimerix.Collections;
using Brimerix.Geometry;
using Brimerix.Ipc;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Logger = Brimerix.UiCommon.Logger;

namespace Brimerix.Input
{
    public class InputCapturerProxy : AppService.BaseAppServiceMessageHandler
    {
        private readonly IIpcConnectableDuplexPipe _pipe;
        private readonly IInputCapturer _capturer;
        private readonly IInputSender _sender;
        private readonly IMouseTransitioner _mouseTransitioner;
        private readonly CursorAutoExiter _cursorAutoExiter;

        /// <summary>
        /// The base handler gets the same pipe this class watches for disconnects, and registers
        /// under the name "InputCapturer".
        /// </summary>
        public InputCapturerProxy(
            IIpcConnectableDuplexPipe pipe,
            IInputCapturer capturer,
            IInputSender sender,
            IMouseTransitioner mouseTransitioner,
            CursorAutoExiter cursorAutoExiter) : base(pipe, "InputCapturer")
        {
            _pipe = pipe;
            // Subscribed here so that a disconnect at any later time stops capturing; this class
            // never detaches the handler.
            _pipe.ConnectionStateChanged += Pipe_ConnectionStateChanged;
            _capturer = capturer;
            _sender = sender;
            _mouseTransitioner = mouseTransitioner;
            _cursorAutoExiter = cursorAutoExiter;
        }

        /// <summary>
        /// Messages without a string "function", or with a name not in the switch, are ignored and
        /// get no reply.
        /// </summary>
        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (message.TryGetValueTyped<string>("function", out string func))
            {
                Logger.Log($"func={func}");
                switch (func)
                {
                    case (nameof(StartCapturing)):
                        {
                            // Stays false unless every parameter is found and StartCapturing
                            // returns true, so any missing field is reported the same way as a
                            // failed start.
                            bool succeeded = false;
                            Exception exception = null;
                            try
                            {
                                // A break below leaves this loop, not the switch, so the reply
                                // after the try is still sent.
                                do
                                {
                                // The arguments are isIos, local edge, remote edge and wakeup
                                // timeout, read from param1 to param4 in that order.
                                if (!message.TryGetValueTyped<ValueSet>("param1", out ValueSet isIosVs))
                                {
                                    Logger.Log(level_enum.warning, "No param1");
                                    break;
                                }
                                if (!isIosVs.TryGetValueTyped<bool>("value", out bool isIos))
                                {
                                    Logger.Log(level_enum.warning, "No isIos in value");
                                    break;
                                }
                                if (!message.TryGetValueTyped<ValueSet>("param2", out ValueSet localEdgeVs))
                                {
                                    Logger.Log(level_enum.warning, "No param2");
                                    break;
                                }
                                if (!localEdgeVs.TryGetValueTyped<int>("value", out int localEdge))
                                {
                                    Logger.Log(level_enum.warning, "No edge in value");
                                    break;
                                }
                                if (!message.TryGetValueTyped<ValueSet>("param3", out ValueSet remoteEdgeVs))
                                {
                                    Logger.Log(level_enum.warning, "No param3");
                                    break;
                                }
                                if (!remoteEdgeVs.TryGetValueTyped<int>("value", out int remoteEdge))
                                {
                                    Logger.Log(level_enum.warning, "No edge in value");
                                    break;
                                }
                                if (!message.TryGetValueTyped<ValueSet>("param4", out ValueSet wakeupTimeoutVs))
                                {
                                    Logger.Log(level_enum.warning, "No param4");
                                    break;
                                }
                                if (!wakeupTimeoutVs.TryGetValueTyped<int>("value", out int wakeupTimeout))
                                {
                                    Logger.Log(level_enum.warning, "No wakeupTimeout in value");
                                    break;
                                }
                                // The edges arrive as ints and are cast straight to RectangleEdge.
                                succeeded = await StartCapturing(isIos, (RectangleEdge)localEdge, (RectangleEdge)remoteEdge, wakeupTimeout);
                                } while (false);
                            }
                            catch (Exception ex)
                            {
                                // The exception is kept rather than rethrown at once, so the
                                // caller still gets a -1 reply before the failure propagates.
                                exception = ex;
                            }
                            var r = new ValueSet();
                            // 0 means capture started; -1 covers missing arguments, a false result
                            // and a thrown exception alike.
                            r.Add("result", succeeded ? 0 : -1);
                            await response(r);

                            if (exception != null)
                            {
                                // Rethrows the captured exception with its original stack trace,
                                // after the reply has gone out.
                                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                            }
                            break;
                        }
                    case (nameof(StopCapturing)):
                        {
                            // No reply is written for this function or the remaining ones.
                            await StopCapturing();
                            break;
                        }
                    case (nameof(IInputCapturer.SetKeyboardShortcut)):
                        {
                            if (!message.TryGetValueTyped<ValueSet>("param1", out ValueSet modifiersVs))
                            {
                                Logger.Log(level_enum.warning, "No param1");
                                break;
                            }
                            if (!modifiersVs.TryGetValueTyped<ValueSet>("value", out ValueSet modifiers))
                            {
                                Logger.Log(level_enum.warning, "No modifiers in value");
                                break;
                            }
                            // The three modifier lookups are not checked; only KeyCode is
                            // required.
                            modifiers.TryGetValueTyped<bool>("Shift", out bool shift);
                            modifiers.TryGetValueTyped<bool>("Control", out bool control);
                            modifiers.TryGetValueTyped<bool>("Alt", out bool alt);
                            if (!modifiers.TryGetValueTyped<int>("KeyCode", out int keyCode))
                            {
                                Logger.Log(level_enum.warning, "No keyCode in value");
                                break;
                            }
                            // Rejects only a shortcut with no modifier and a KeyCode of 0; for
                            // example, Shift alone with KeyCode 0 passes, and so does a nonzero
                            // KeyCode with no modifiers.
                            if (!shift && !control && !alt && keyCode == 0)
                            {
                                Logger.Log(level_enum.warning, "No modifiers in list");
                                break;
                            }
                            // The capturer is changed only inside the posted delegate, the same
                            // way start and stop reach it.
                            await BtThreading.PostAsync(async () =>
                            {
                                _capturer.SetKeyboardShortcut(shift, control, alt, keyCode);
                            });
                            break;
                        }
                    case (nameof(IInputCapturer.SetPriorities)):
                        {
                            // process priority 
                            if (!message.TryGetValueTyped<ValueSet>("param1", out ValueSet processPriorityVs))
                            {
                                Logger.Log(level_enum.warning, "No param1");
                                break;
                            }
                            if (!processPriorityVs.TryGetValueTyped<int>("value", out int processPriority))
                            {
                                Logger.Log(level_enum.warning, "No processPriority in value");
                                break;
                            }
                            // thread priority 
                            if (!message.TryGetValueTyped<ValueSet>("param2", out ValueSet threadPriorityVs))
                            {
                                Logger.Log(level_enum.warning, "No param2");
                                break;
                            }
                            if (!threadPriorityVs.TryGetValueTyped<int>("value", out int threadPriority))
                            {
                                Logger.Log(level_enum.warning, "No threadPriority in value");
                                break;
                            }
                            await BtThreading.PostAsync(async () =>
                            {
                                // The raw ints are cast to the .NET ProcessPriorityClass and
                                // ThreadPriority enums, so the sender must use those enums'
                                // numeric values.
                                _capturer.SetPriorities((ProcessPriorityClass)processPriority, (System.Threading.ThreadPriority)threadPriority);
                            });
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The transitioner's edges are set and the auto-exiter is started before the sender is
        /// initialised and the capturer starts. The result is whatever the capturer's Start
        /// returns.
        /// </summary>
        private async Task<bool> StartCapturing(bool isIos, RectangleEdge localEdge, RectangleEdge remoteEdge, int wakeupTimeout)
        {
            return await BtThreading.PostAsync(async () =>
            {
                _mouseTransitioner.LocalEdge = localEdge;
                _mouseTransitioner.RemoteEdge = remoteEdge;

                _cursorAutoExiter.Start(remoteEdge);

                _sender.Init(isIos, wakeupTimeout);
                return _capturer.Start(localEdge);
            });
        }

        /// <summary>
        /// Returns the mouse to local first, then stops the auto-exiter, the sender and the
        /// capturer, roughly the reverse of the start order.
        /// </summary>
        private async Task StopCapturing()
        {
            Logger.LogFunction();
            await BtThreading.PostAsync(async () =>
            {
                _mouseTransitioner.TransitionToLocal(null);
                _cursorAutoExiter.Stop();
                _sender.Stop();
                _capturer.Stop();
            });
        }

        /// <summary>
        /// This is async void because it is an event handler. Only a disconnect acts; a reconnect
        /// is just logged.
        /// </summary>
        private async void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"Connect = {connected}");
            if (!connected)
            {
                await StopCapturing();
            }
        }
    }
}
