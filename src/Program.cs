using System;
using System.Threading;
using System.Windows.Threading;
using Brimerix.Input;
using Brimerix.Ipc;
using Brimerix.Swig.bluetooth;
using Brimerix.UiCommon;
using Brimerix.Win32;
using Brimerix.Win32.Hooks;
using Brimerix.Windows;

namespace Brimerix
{
    public static class Program
    {
        /// <summary>
        /// The first argument names the pipe that the companion app connects to.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Logger.Log($"{Version.ProductName} {Version.FullVersion}");
            Run(args.Length > 0 ? args[0] : "Brimerix.Input");
        }

        private static void Run(string pipeName)
        {
            var windowsApi = new WindowsApi();
            var window = new CapturingWindow(new ScreenApi(windowsApi));
            var parts = new InputParts(windowsApi, window, window, new MouseHook(), new KeyboardHook());
            var pipe = new NamedPipeServer(pipeName);
            parts.Serve(pipe, new BluetoothPeerManager());

            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
            MainThreadDispatcher.Initialize(SynchronizationContext.Current);
            pipe.Start();
            Dispatcher.Run();
        }
    }
}
