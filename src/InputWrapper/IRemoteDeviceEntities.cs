/*
 * Declares a store of HID device clients and HID report providers, each looked up, added and
 * removed by an address string. Adding a client also registers a callback that receives an
 * error_code.
 */
using Brimerix.Swig.common;
using Brimerix.Swig.input;
using System;

namespace Brimerix.InputWrapper
{
    public interface IRemoteDeviceEntities
    {
        HIDDeviceClient GetHidDeviceClient(string address);
        HIDDeviceClient AddHidDeviceClient(string address, Action<error_code> onDisconnected);
        void RemoveHidDeviceClient(string address);
        void RemoveAll();

        HIDReportProvider GetHidReportProvider(string address = "");
        HIDReportProvider AddHidReportProvider(string address, bool isIos);
        void RemoveHidReportProvider(string address);
    }
}
