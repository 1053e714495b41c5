/*
 * Holds the HID driver name that DriverIpcHandler compares against and the registry path, value
 * name and prefix used to read the driver's image path.
 */
namespace WebphoneBtPwa.WebObjects.Drivers
{
    public sealed class DriverVerifierConstants
    {

        public static string HID_DRIVER_NAME { get; } = "Hid";

        public static string HID_DRIVER_REG_PATH { get; } = "SYSTEM\\CurrentControlSet\\Services\\IntelBTHIDDriver";

        public static string DRIVER_REG_PATH_VALUE { get; } = "ImagePath";

        public static string SYSTEM_ROOT { get; } = "\\SystemRoot";
    }
}
