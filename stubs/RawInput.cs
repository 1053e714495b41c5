// Stand-in for the RawInput.Sharp library (not served here): reads mouse packets with user32's
// GetRawInputData and registers for them with RegisterRawInputDevices. It only works on Windows.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Linearstar.Windows.RawInput.Native;

namespace Linearstar.Windows.RawInput.Native
{
    [Flags]
    public enum RawMouseFlags : ushort
    {
        MoveRelative = 0,
        MoveAbsolute = 1,
    }

    [Flags]
    public enum RawMouseButtonFlags : ushort
    {
        None = 0,
        LeftButtonDown = 0x0001,
        LeftButtonUp = 0x0002,
        RightButtonDown = 0x0004,
        RightButtonUp = 0x0008,
        MiddleButtonDown = 0x0010,
        MiddleButtonUp = 0x0020,
        MouseWheel = 0x0400,
    }

    /// <summary>
    /// One mouse packet: move flags, button flags, the wheel's button data and the move.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RawMouse
    {
        [FieldOffset(0)] public RawMouseFlags Flags;
        [FieldOffset(4)] public RawMouseButtonFlags Buttons;
        [FieldOffset(6)] public short ButtonData;
        [FieldOffset(12)] public int LastX;
        [FieldOffset(16)] public int LastY;
    }
}

namespace Linearstar.Windows.RawInput
{
    public struct HidUsageAndPage
    {
        public static readonly HidUsageAndPage Mouse = new HidUsageAndPage(1, 2);

        public HidUsageAndPage(ushort usagePage, ushort usage)
        {
            UsagePage = usagePage;
            Usage = usage;
        }

        public ushort UsagePage { get; }
        public ushort Usage { get; }
    }

    [Flags]
    public enum RawInputDeviceFlags : uint
    {
        None = 0,
        Remove = 0x0001,
        InputSink = 0x0100,
    }

    public class RawInputData
    {
        private const uint RID_INPUT = 0x10000003;
        private const uint RIM_TYPEMOUSE = 0;

        protected RawInputData()
        {
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetRawInputData(IntPtr hRawInput, uint uiCommand, IntPtr pData, ref uint pcbSize, uint cbSizeHeader);

        /// <summary>
        /// Reads the packet behind a WM_INPUT lParam; a packet of another device than a mouse gives
        /// a plain RawInputData.
        /// </summary>
        public static RawInputData FromHandle(IntPtr lParam)
        {
            uint headerSize = (uint)(8 + 2 * IntPtr.Size);
            uint size = 0;
            GetRawInputData(lParam, RID_INPUT, IntPtr.Zero, ref size, headerSize);
            IntPtr buffer = Marshal.AllocHGlobal((int)size);
            try
            {
                if (GetRawInputData(lParam, RID_INPUT, buffer, ref size, headerSize) != size)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                if ((uint)Marshal.ReadInt32(buffer) != RIM_TYPEMOUSE)
                {
                    return new RawInputData();
                }
                var mouse = Marshal.PtrToStructure<RawMouse>(buffer + (int)headerSize);
                return new RawInputMouseData(mouse);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    public class RawInputMouseData : RawInputData
    {
        public RawInputMouseData(RawMouse mouse)
        {
            Mouse = mouse;
        }

        public RawMouse Mouse { get; }
    }

    public static class RawInputDevice
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RAWINPUTDEVICE
        {
            public ushort UsagePage;
            public ushort Usage;
            public RawInputDeviceFlags Flags;
            public IntPtr Target;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] devices, uint count, uint size);

        public static void RegisterDevice(HidUsageAndPage usageAndPage, RawInputDeviceFlags flags, IntPtr hWndTarget)
        {
            var device = new RAWINPUTDEVICE { UsagePage = usageAndPage.UsagePage, Usage = usageAndPage.Usage, Flags = flags, Target = hWndTarget };
            if (!RegisterRawInputDevices(new[] { device }, 1, (uint)Marshal.SizeOf(typeof(RAWINPUTDEVICE))))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        public static void UnregisterDevice(HidUsageAndPage usageAndPage)
        {
            RegisterDevice(usageAndPage, RawInputDeviceFlags.Remove, IntPtr.Zero);
        }
    }
}
