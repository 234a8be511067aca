/*
 * Holds one keyboard event built from a WPF Key, converting it to a Win32 virtual-key code and
 * leaving scan code, time and extra info at zero. Equality compares all five fields, and the hash
 * combines the same fields, so equal values hash alike.
 */
using System;
using System.Windows.Input;

namespace Cysaren.Windows.Input
{
    #pragma warning disable CA1815 // Override equals and operator equals on value types

    public struct KeyboardInput : IEquatable<KeyboardInput>
    {
        readonly short virtualKey;
        readonly short scanCode;
        readonly KeyboardInputOption inputOption;
        readonly int time;
        readonly UIntPtr extraInfo;

        public KeyboardInput(Key pVirtualKey, KeyboardInputOption pInputOption = KeyboardInputOption.MakeKey)
        {
            // KeyInterop maps the WPF Key to its Win32 virtual-key code, and the cast to short
            // keeps only the low 16 bits.
            virtualKey = (short)KeyInterop.VirtualKeyFromKey(pVirtualKey);
            scanCode = default;
            inputOption = pInputOption;
            time = default;
            extraInfo = default;
        }

        public bool Equals(KeyboardInput pOther)
        {
            return
                virtualKey == pOther.virtualKey &&
                scanCode == pOther.scanCode &&
                inputOption == pOther.inputOption &&
                time == pOther.time &&
                extraInfo.Equals(pOther.extraInfo);
        }

        public override bool Equals(object pObject)
        {
            // Returns false for null or for any object that is not a KeyboardInput before
            // unboxing, so the cast cannot throw.
            return
                pObject != null &&
                pObject is KeyboardInput &&
                Equals((KeyboardInput)pObject);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = virtualKey.GetHashCode();

                // Each step multiplies the running hash by 397 and XORs in the next field, and
                // unchecked lets the multiplication wrap instead of throwing.
                hashCode = (hashCode * 397) ^ scanCode.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)inputOption;
                hashCode = (hashCode * 397) ^ time;
                hashCode = (hashCode * 397) ^ extraInfo.GetHashCode();

                return hashCode;
            }
        }

        public static bool operator ==(KeyboardInput pLeft, KeyboardInput pRight)
        {
            return pLeft.Equals(pRight);
        }

        public static bool operator !=(KeyboardInput pLeft, KeyboardInput pRight)
        {
            return !pLeft.Equals(pRight);
        }
    }

    #pragma warning restore CA1815 // Override equals and operator equals on value types
}
