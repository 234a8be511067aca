/*
 * Bit flags for image loading, combinable with bitwise OR.
 */
namespace Cysaren.Windows.Resources {

    using System;

    [Flags]
    public enum LoadImageOptions {

        CreateDibSection = 0x00002000,
        /// <summary>
        /// Zero adds no bit, so HasFlag(DefaultColor) is true for every value.
        /// </summary>
        DefaultColor = 0x00000000,
        DefaultSize = 0x0040,
        LoadFromFile = 0x0010,
        LoadMap3DColors = 0x00001000,
        LoadTransparent = 0x0020,
        Monochrome = 0x0001,
        Shared = 0x00008000,
        VgaColor = 0x0080,

    }
}
