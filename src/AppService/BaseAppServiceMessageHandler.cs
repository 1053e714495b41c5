using System;
using System.Threading.Tasks;
using Brimerix.Collections;
using Brimerix.Errors;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Windows.Foundation.Collections;

namespace Brimerix.AppService
{
    /// <summary>
    /// Handles the pipe's requests whose "class" entry is this handler's class name.
    /// </summary>
    public abstract class BaseAppServiceMessageHandler
    {
        private readonly string _className;

        protected BaseAppServiceMessageHandler(IIpcConnectableDuplexPipe pipe, string className)
        {
            _className = className;
            pipe.MessageReceived += Pipe_MessageReceived;
        }

        protected abstract Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response);

        private async void Pipe_MessageReceived(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("class", out string className) || className != _className)
            {
                return;
            }
            try
            {
                await HandleMessageImpl(message, response);
            }
            catch (Exception e)
            {
                Logger.Error($"{_className} failed: {ExceptionUtils.ToStringNoStack(e)}");
            }
        }
    }
}
