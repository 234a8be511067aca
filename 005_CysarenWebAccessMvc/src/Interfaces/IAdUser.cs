/*
 * Adds a getter-only list of IAdGroup entries to an account.
 */
using System.Collections.Generic;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IAdUser : IAdAccount
    {
        IList<IAdGroup> Groups { get; }
    }
}
