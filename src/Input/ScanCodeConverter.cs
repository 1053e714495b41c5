using System.Collections.Generic;
using static InputPassthrough.VirtualVkKeyboard;

namespace Brimerix.Input
{
    /// <summary>
    /// Turns a hook's key into the scan code that the phone gets.
    /// </summary>
    public class ScanCodeConverter
    {
        // Keys that Windows sends as extended; a hook's scan code lacks their 0xE0 prefix, so they
        // are told apart by their virtual-key code.
        private static readonly HashSet<uint> ExtendedKeys = new HashSet<uint>
        {
            VK_LEFT, VK_UP, VK_RIGHT, VK_DOWN, VK_INSERT, VK_DELETE, VK_HOME, VK_END, VK_PRIOR, VK_NEXT,
            VK_RCONTROL, VK_RMENU, VK_LWIN, VK_RWIN, VK_APPS, VK_DIVIDE,
        };

        private bool _isIos;

        public void SetOs(bool isIos)
        {
            _isIos = isIos;
        }

        /// <summary>
        /// For iOS, Ctrl and the Windows (Command) keys swap, so Ctrl+C reaches the phone as
        /// Command+C.
        /// </summary>
        public uint Convert(uint vkCode, uint scanCode)
        {
            if (_isIos)
            {
                switch (vkCode)
                {
                    case VK_LCONTROL: return SC_LWIN;
                    case VK_RCONTROL: return SC_RWIN;
                    case VK_LWIN: return SC_LCONTROL;
                    case VK_RWIN: return SC_RCONTROL;
                }
            }
            return ExtendedKeys.Contains(vkCode) ? EXTENDED_SCAN_CODE_PREFIX | (scanCode & 0xFF) : scanCode;
        }
    }
}
