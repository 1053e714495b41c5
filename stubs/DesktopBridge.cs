// Stand-in for the SWIG bindings of the native desktop bridge, a C++ Bluetooth core that is not
// here. HIDReportProvider stands in for the Bluetooth HID link to the phone: it prints each report
// and keeps it in Reports, in order, instead of sending it.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SwigDesktopBridge
{
    public enum level_enum
    {
        debug = 1,
        info = 2,
        warning = 3,
        error = 4,
    }
}

namespace Brimerix.Swig.common
{
    public class error_code : IDisposable
    {
        private readonly int _value;

        public error_code(int value)
        {
            _value = value;
        }

        public int value()
        {
            return _value;
        }

        public void Dispose()
        {
        }
    }
}

namespace Brimerix.Swig.input
{
    public interface IHIDReportProvider
    {
        void sendMouseMove(int dx, int dy);
        void sendMouseLeftClick(bool pressed);
        void sendMouseRightClick(bool pressed);
        void sendMouseScroll(int delta);
        void sendKey(int scanCode, bool pressed);
    }

    public class HIDReportProvider : IHIDReportProvider, IDisposable
    {
        private readonly List<string> _reports = new List<string>();

        public HIDReportProvider(string address, bool isIos)
        {
            Send($"HID provider for '{address}', iOS={isIos}");
        }

        /// <summary>
        /// A copy of the reports sent so far, oldest first.
        /// </summary>
        public List<string> Reports
        {
            get { lock (_reports) { return new List<string>(_reports); } }
        }

        public void sendMouseMove(int dx, int dy) => Send($"HID mouse move {dx},{dy}");
        public void sendMouseLeftClick(bool pressed) => Send($"HID mouse left {(pressed ? "down" : "up")}");
        public void sendMouseRightClick(bool pressed) => Send($"HID mouse right {(pressed ? "down" : "up")}");
        public void sendMouseScroll(int delta) => Send($"HID mouse scroll {delta}");
        public void sendKey(int scanCode, bool pressed) => Send($"HID key 0x{scanCode:X} {(pressed ? "down" : "up")}");

        public void Dispose() => Send("HID provider closed");

        private void Send(string report)
        {
            lock (_reports)
            {
                _reports.Add(report);
            }
            Console.WriteLine(report);
        }
    }

    public class HIDDeviceClient : IDisposable
    {
        private readonly string _address;
        private Action<common.error_code> _onDisconnected;

        public HIDDeviceClient(string address, Action<common.error_code> onDisconnected)
        {
            _address = address;
            _onDisconnected = onDisconnected;
        }

        public void Dispose()
        {
            Console.WriteLine($"HID device client for '{_address}' closed");
            _onDisconnected = null;
        }
    }
}

namespace Brimerix.Swig.bluetooth
{
    public class BluetoothPeerManager
    {
        // The HID driver's service key, as in src/WebphoneBtPwa/WebObjects/Drivers/DriverVerifierConstants.cs.
        private const string HID_DRIVER_REG_PATH = "SYSTEM\\CurrentControlSet\\Services\\IntelBTHIDDriver";
        private const int ERROR_FILE_NOT_FOUND = 2;

        /// <summary>
        /// 0 when the HID driver's service is registered with an ImagePath, else file not found.
        /// </summary>
        public common.error_code verifyHidDriverVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(HID_DRIVER_REG_PATH))
            {
                return new common.error_code(key?.GetValue("ImagePath") != null ? 0 : ERROR_FILE_NOT_FOUND);
            }
        }
    }
}
