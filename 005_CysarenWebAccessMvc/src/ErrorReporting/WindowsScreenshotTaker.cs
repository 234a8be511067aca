/*
 * Copies the pixels of all monitors into one new bitmap, which the caller owns and must dispose.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Captures the whole virtual screen.
    /// </summary>
    public class WindowsScreenshotTaker : IScreenshotTaker
    {
        public Bitmap TakeScreenshot()
        {
            // The virtual screen's origin is negative when a monitor lies left of or above the
            // primary one.
            Rectangle lBounds = SystemInformation.VirtualScreen;
            var lBitmap = new Bitmap(lBounds.Width, lBounds.Height);
            using (Graphics lGraphics = Graphics.FromImage(lBitmap))
            {
                // Copying from that origin to (0,0) shifts every monitor into the bitmap's
                // positive coordinates.
                lGraphics.CopyFromScreen(lBounds.Location, Point.Empty, lBounds.Size);
            }

            return lBitmap;
        }
    }
}
