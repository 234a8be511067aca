/*
 * Prints two combined flag values and whether KeyboardInput values compare equal, then calls
 * ErrorHandlingApi.ResetLastError. Each of those two steps has its own try block, so an exception
 * in the first is reported by type name and the second still runs.
 */
using System;
using System.Windows.Input;
using Cysaren.Windows.ErrorHandling;
using Cysaren.Windows.Input;
using Cysaren.Windows.Resources;

namespace WindowsExample
{
    static class Program
    {
        static void Main()
        {
            // The second argument is the same combination cast to int, so {1:X} shows its bits in
            // hexadecimal beside the enum's text form.
            Console.WriteLine("LoadImageOptions: {0} = 0x{1:X}", LoadImageOptions.LoadFromFile | LoadImageOptions.LoadTransparent,
                (int)(LoadImageOptions.LoadFromFile | LoadImageOptions.LoadTransparent));
            Console.WriteLine("KeyboardInputOption: {0}", KeyboardInputOption.KeyUp | KeyboardInputOption.ExtendedKey);
            Console.WriteLine("default KeyboardInput == default: {0}", default(KeyboardInput) == new KeyboardInput());
            try
            {
                var lKeyDown = new KeyboardInput(Key.A);
                var lKeyUp = new KeyboardInput(Key.A, KeyboardInputOption.KeyUp);
                // A key-down value is compared with a fresh equal one and with the key-up value,
                // which differs only by the KeyUp option.
                Console.WriteLine("A down == A down: {0}, A down == A up: {1}", lKeyDown == new KeyboardInput(Key.A), lKeyDown == lKeyUp);
            }
            catch (Exception lException)
            {
                Console.WriteLine("KeyboardInput(Key) runs on Windows only: {0}", lException.GetType().Name);
            }
            try
            {
                ErrorHandlingApi.ResetLastError();
                Console.WriteLine("ResetLastError: done");
            }
            catch (Exception lException)
            {
                Console.WriteLine("ResetLastError runs on Windows only: {0}", lException.GetType().Name);
            }
        }
    }
}
