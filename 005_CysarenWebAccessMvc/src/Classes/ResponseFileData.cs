/*
 * Holds a file name and its suffix as separate strings.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public class ResponseFileData
    {
        public string FileName { get; set; }
        public string Suffix { get; set; }
    }
}
