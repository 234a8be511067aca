/*
 * None is zero, so an unset BuildTarget value defaults to None.
 */
namespace Cysaren.WebAccessMvc.Classes
{
    public enum BuildTarget
    {
        None = 0,
        Demo = 1,
        Full = 2
    }
}
