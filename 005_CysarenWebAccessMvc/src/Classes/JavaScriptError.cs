/*
 * Data holder for a message, URL and line number.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public class JavaScriptError
    {
        public string Message { get; set; }
        public string Url { get; set; }
        public int Line { get; set; }
    }
}
