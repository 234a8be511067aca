/*
 * Settable id, name and enabled flag, plus a getter-only display name.
 */
namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IPermission
    {
        int Id { get; set; }

        string Name { get; set; }

        string DisplayName { get; }

        bool IsEnabled { get; set; }
    }
}
