/*
 * The last setup dialog: it requests the web access once so the site is compiled, and shows its address.
 */
using Cysaren.WebAccess.Mvc.CustomSetup.Resources;

namespace Cysaren.WebAccess.Mvc.CustomSetup
{
    public partial class StartWebsite : BaseForm
    {
        public StartWebsite()
        {
            Text = Setup.GetSetupTitle();
        }
    }
}
