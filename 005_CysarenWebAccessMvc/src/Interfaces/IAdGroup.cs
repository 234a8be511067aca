namespace Cysaren.WebAccessMvc.Interfaces
{
    /// <summary>
    /// A group account of the machine or the domain.
    /// </summary>
    public interface IAdGroup : IAdAccount
    {
    }
}
