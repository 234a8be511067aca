using System.Drawing;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Interface for the ferivied ScreenshotTaker-Classes
    /// </summary>
    public interface IScreenshotTaker
    {
        /// <summary>
        /// Takes the screenshot.
        /// </summary>
        /// <returns>A Bitmap-screenshot</returns>
        Bitmap TakeScreenshot();
    }
}
