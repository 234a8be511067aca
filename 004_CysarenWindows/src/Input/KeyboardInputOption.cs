/*
 * Bit flags combined with OR; MakeKey is 0, the absence of KeyUp.
 */
using System;

namespace Cysaren.Windows.Input
{
    [Flags]
    public enum KeyboardInputOption : uint
    {
        MakeKey = 0x0000,
        ExtendedKey = 0x0001,
        KeyUp = 0x0002,
        Unicode = 0x0004,
        ScanCode = 0x0008
    }
}
