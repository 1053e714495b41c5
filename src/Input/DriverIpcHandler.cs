/*
 * Handles app-service messages that arrive on a pipe passed to the base handler with the name
 * "DriverVerifier". Each message names a function, either VerifyDriver or GetBuildVersion, and
 * carries the driver name in param1's "value". The handler answers through the response callback
 * with a single "result" entry. A missing or mistyped key is logged and gets no reply, and an
 * unknown function is only logged.
 */
using System;
using Brimerix.UiCommon;
using Brimerix.Errors;
using Brimerix.Ipc;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Brimerix.AppService;
using Brimerix.Collections;
using WebphoneBtPwa.WebObjects.Drivers;
using Brimerix.Swig.bluetooth;

namespace Brimerix.Input
{
    public class DriverIpcHandler : BaseAppServiceMessageHandler
    {

        private readonly BluetoothPeerManager _btPeerManager;
  

        public DriverIpcHandler(IIpcConnectableDuplexPipe pipe, BluetoothPeerManager btPeerManager) : base(pipe, "DriverVerifier")
        {
            _btPeerManager = btPeerManager;
        }


        protected async override Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("function", out string fn))
            {
                // A message without a string "function" gets no reply.
                Logger.Log(level_enum.error, "No function");
                return;
            }
            Logger.Log("func=" + fn);
            switch (fn)
            {
                case "VerifyDriver":
                    if (!message.TryGetValueTyped("param1", out ValueSet param))
                    {
                        Logger.Log(level_enum.error, "No param1");
                        return;
                    }
                    if (!param.TryGetValueTyped("value", out string driverName))
                    {
                        Logger.Log(level_enum.error, "No driver name in value");
                        return;
                    }
                    await HandleVerifyDriver(driverName, response);
                    break;
                case "GetBuildVersion":
                    // The param and driverName variables declared in the VerifyDriver case are
                    // reused here, since the whole switch shares one scope.
                    if (!message.TryGetValueTyped("param1", out param))
                    {
                        Logger.Log(level_enum.error, "No param1");
                        return;
                    }
                    if (!param.TryGetValueTyped("value", out driverName))
                    {
                        Logger.Log(level_enum.error, "No driver name in value");
                        return;
                    }
                    await HandleGetBuildVersion(driverName, response);
                    break;
                default:
                    Logger.Log(level_enum.error, "Unsupported function " + fn);
                    break;
            }
        }

        private async Task HandleVerifyDriver(
            string driverName,
            Func<ValueSet, Task> response)
        {
            Swig.common.error_code ec = null;
            // Only the HID driver name is checked; any other name leaves ec null, and the reply is
            // -1.
            if (driverName == DriverVerifierConstants.HID_DRIVER_NAME)
            {
                 ec = _btPeerManager.verifyHidDriverVersion();
            }
            Logger.Log($"verify {driverName} driver, result={ec?.value()}");
            var replymsg = new ValueSet
            {
                { "result", ec != null ? ec.value() : -1 }
            };
            await response(replymsg);
            // Disposes the wrapped error code only after its value has been copied into the reply.
            ec?.Dispose();
        }
        private async Task HandleGetBuildVersion(
           string driverName,
           Func<ValueSet, Task> response)
        {
            // The empty string is the reply for other driver names, a missing key or value, a
            // non-string value, or an exception.
            string buildVersion = "";
            Microsoft.Win32.RegistryKey regkey = null;
            try
            {
                if (driverName == DriverVerifierConstants.HID_DRIVER_NAME)
                {
                    regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DriverVerifierConstants.HID_DRIVER_REG_PATH);
                    buildVersion = (regkey?.GetValue(DriverVerifierConstants.DRIVER_REG_PATH_VALUE) as string) ?? "";
                    // Turns the \SystemRoot prefix into the real Windows folder, e.g.
                    // \SystemRoot\System32\drivers\x.sys becomes
                    // C:\Windows\System32\drivers\x.sys; the match is case-sensitive.
                    buildVersion = buildVersion.Replace(DriverVerifierConstants.SYSTEM_ROOT, Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                    Logger.Log(driverName + ": " + buildVersion);
                }
            }
            catch(Exception e)
            {
                // Errors such as being denied access to the key are logged as warnings, and a
                // reply is still sent.
                Logger.Log(level_enum.warning, "ex=" + ExceptionUtils.ToStringNoStack(e));

            }
            finally
            {
                // The key is closed whether or not reading it threw.
                if (regkey != null)
                {
                    regkey.Close();
                }
            }
          
            var replymsg = new ValueSet
            {
                { "result", buildVersion},
            };
            await response(replymsg);
        }

    }
}
