/*
 * Check-box states start at 1, so default(CheckState), which is zero, matches no member.
 */
namespace Cysaren.WebAccessMvc.Helpers
{
    public enum CheckState
    {
        Invalide = 1,
        Checked = 2,
        Unchecked = 3,
        Mixed = 4
    }
}
