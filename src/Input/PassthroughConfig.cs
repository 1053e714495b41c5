namespace Brimerix.Input
{
    public static class PassthroughConfig
    {
        // HID deltas are 16 bit signed ints
        public static int MAX_HID_DELTA = 0x7FFF;

        public static bool DEBUG_COORDS = false;
    }
}
