/*
 * Shown when SpaceObServer's database uses Windows authentication: the application pool's account then needs access to
 * that database.
 */
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class ConnectionStringWinAuth : BaseForm
    {
        public ConnectionStringWinAuth()
        {
            Text = Setup.GetConnectionstring();
        }
    }
}
