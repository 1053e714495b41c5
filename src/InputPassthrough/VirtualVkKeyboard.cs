namespace InputPassthrough
{
    /// <summary>
    /// Windows' virtual-key codes and scan codes of the keys that ScanCodeConverter and
    /// InputCapturer treat apart.
    /// </summary>
    public static class VirtualVkKeyboard
    {
        public const uint EXTENDED_SCAN_CODE_PREFIX = 0xE000;

        public const uint VK_PRIOR = 0x21;
        public const uint VK_NEXT = 0x22;
        public const uint VK_END = 0x23;
        public const uint VK_HOME = 0x24;
        public const uint VK_LEFT = 0x25;
        public const uint VK_UP = 0x26;
        public const uint VK_RIGHT = 0x27;
        public const uint VK_DOWN = 0x28;
        public const uint VK_INSERT = 0x2D;
        public const uint VK_DELETE = 0x2E;
        public const uint VK_LWIN = 0x5B;
        public const uint VK_RWIN = 0x5C;
        public const uint VK_APPS = 0x5D;
        public const uint VK_DIVIDE = 0x6F;
        public const uint VK_LSHIFT = 0xA0;
        public const uint VK_RSHIFT = 0xA1;
        public const uint VK_LCONTROL = 0xA2;
        public const uint VK_RCONTROL = 0xA3;
        public const uint VK_LMENU = 0xA4;
        public const uint VK_RMENU = 0xA5;

        public const uint SC_LCONTROL = 0x1D;
        public const uint SC_RCONTROL = EXTENDED_SCAN_CODE_PREFIX | 0x1D;
        public const uint SC_LWIN = EXTENDED_SCAN_CODE_PREFIX | 0x5B;
        public const uint SC_RWIN = EXTENDED_SCAN_CODE_PREFIX | 0x5C;
    }
}
