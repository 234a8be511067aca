/*
 * Carries a single string, WebName, with no logic.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public class ResponseImageData
    {
        public string WebName { get; set; }
    }
}
