/*
 * Carries an identifier and a flag marking whether it refers to a group.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public class FilterDto
    {
        public long Id { get; set; }
        public bool IsGroup { get; set; }
    }
}
