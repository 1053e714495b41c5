/*
 * Maps function-call messages from an IPC pipe onto the input sender and the mouse transitioner,
 * and runs the work through PostAsync. It also listens for the sender's SendingMouseChanged and
 * SendingKeyboardChanged events. It sends each change back over the same pipe as a message
 * carrying the class name, the event name and a "Sending" flag, dispatched to the main thread.
 */
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Brimerix.Windows;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using static Brimerix.Bluetooth.Threading.BtThreading;
using System.Diagnostics;
using System.Threading;

namespace Brimerix.Input
{
    public class InputSenderProxy : BaseAppServiceMessageHandler
    {
        private readonly IIpcConnectableDuplexPipe _pipe;
        private readonly IInputSender _sender;
        private readonly IMouseTransitioner _mouseTransitioner;

        public InputSenderProxy(IIpcConnectableDuplexPipe pipe,
                                IInputSender sender,
                                IMouseTransitioner mouseTransitioner) : base(pipe, "InputSender")
        {
            _pipe = pipe;
            _sender = sender;
            _sender.SendingMouseChanged += Sender_SendingMouseChanged;
            _sender.SendingKeyboardChanged += Sender_SendingKeyboardChanged;
            _mouseTransitioner = mouseTransitioner;
        }

        /// <summary>
        /// Messages without a string "function" entry are ignored without a reply. AllowSending and
        /// StopSendingMouse reply with "result" set to 0 on success or -1 on failure. SetPriorities
        /// and unknown functions return without any reply.
        /// </summary>
        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("function", out string func))
            {
                return;
            }

            Logger.Log($"func={func}");
            bool ok = true;

            switch (func)
            {
                case "AllowSending":
                    // The reply reflects the bool returned by AllowTransitionToRemote, run through
                    // PostAsync.
                    ok = await PostAsync(
                        async () =>
                        {
                            return _mouseTransitioner.AllowTransitionToRemote();
                        }
                    );
                    await response.Invoke(new ValueSet() { { "result", ok ? 0 : -1 } });
                    return;

                case "StopSendingMouse":
                    {
                        // The coordinate is expected as a double under "value" in a nested
                        // ValueSet named param1; a missing param1 also produces a -1 reply.
                        if (message.TryGetValueTyped("param1", out ValueSet coordinateVs))
                        {
                            // A missing coordinate reaches the common reply below as a failure.
                            if (!coordinateVs.TryGetValueTyped("value", out double coordinate))
                            {
                                Logger.Log(level_enum.error, $"No coordinate in value");
                                ok = false;
                                break;
                            }
                            // ok stays true here, so the reply is 0 once the posted transition
                            // call is awaited.
                            await PostAsync(async () => _mouseTransitioner.TransitionToLocal(coordinate));
                        }
                        else
                        {
                            Logger.Log(level_enum.error, $"No param1");
                            ok = false;
                        }
                        break;
                    }

                case "SetPriorities":
                    {
                        // Both priorities arrive as ints under "value" in nested ValueSets param1
                        // and param2 and are cast to the enums. Any missing piece logs and returns
                        // with no change and no reply.
                        if (message.TryGetValueTyped("param1", out ValueSet processPriorityVs))
                        {
                            if (!processPriorityVs.TryGetValueTyped("value", out int processPriority))
                            {
                                Logger.Log(level_enum.error, $"No processPriority in value");
                                return;
                            }
                            if (!message.TryGetValueTyped("param2", out ValueSet threadPriorityVs))
                            {
                                Logger.Log(level_enum.error, $"No param2");
                                return;
                            }
                            if (!threadPriorityVs.TryGetValueTyped("value", out int threadPriority))
                            {
                                Logger.Log(level_enum.error, $"No threadPriority in value");
                                return;
                            }
                            await PostAsync(async () => _sender.SetPriorities(
                                    (ProcessPriorityClass)processPriority, (ThreadPriority)threadPriority));
                        }
                        else
                        {
                            Logger.Log(level_enum.error, $"No param1");
                        }
                        return;
                    }

                default:
                    Logger.Log(level_enum.error, $"Unknown func: {func}");
                    return;
            }

            ValueSet vs = new ValueSet() { { "result", ok ? 0 : -1 } };
            await response.Invoke(vs);
        }

        /// <summary>
        /// Forwards the sender's keyboard state to the pipe's peer; the send is queued on the main
        /// thread dispatcher as fire-and-forget.
        /// </summary>
        private void Sender_SendingKeyboardChanged(bool sending)
        {
            Logger.LogFunction();
            MainThreadDispatcher.InvokeAsync(async () => 
            {
                ValueSet vs = new ValueSet()
                    {
                        { "class", "InputSender" },
                        { "event", "SendingKeyboardChanged" },
                        { "Sending", sending }
                    };
                await _pipe.SendMessageSafe(vs);
                return;
            },
            fireAndForget: true);
        }

        /// <summary>
        /// Mirrors the keyboard handler for the mouse state, with "SendingMouseChanged" as the
        /// event name.
        /// </summary>
        private void Sender_SendingMouseChanged(bool sending)
        {
            Logger.LogFunction();
            MainThreadDispatcher.InvokeAsync(async () => 
            {
                ValueSet vs = new ValueSet()
                    {
                        { "class", "InputSender" },
                        { "event", "SendingMouseChanged" },
                        { "Sending", sending }
                    };
                await _pipe.SendMessageSafe(vs);
                return;
            },
            fireAndForget: true);
        }
    }
}
