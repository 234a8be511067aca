using System;
using System.DirectoryServices.AccountManagement;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.Security;
using Cysaren.WebAccessMvc.Classes;

namespace Cysaren.WebAccessMvc.Models
{
    /// <summary>
    /// Sign-in: the site's authentication mode, the credential checks and the Forms ticket cookie.
    /// </summary>
    public static class AuthModel
    {
        /// <summary>The mode of system.web/authentication in Web.config.</summary>
        public static AuthenticationMode CurrentAuthenticationMode
        {
            get
            {
                var lSection = (AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication");
                return lSection.Mode;
            }
        }

        /// <summary>Checks the credentials against the domain.</summary>
        public static bool ValidateDomainContext(string pSamAccountName, string pPassword, string pDomain)
        {
            using (var lContext = new PrincipalContext(ContextType.Domain, string.IsNullOrEmpty(pDomain) ? AdHandler.ComputerDomain : pDomain))
            {
                return lContext.ValidateCredentials(pSamAccountName, pPassword);
            }
        }

        /// <summary>Checks the credentials against the accounts of the machine.</summary>
        public static bool ValidateMachineContext(string pSamAccountName, string pPassword, string pMachineName)
        {
            using (var lContext = new PrincipalContext(ContextType.Machine, pMachineName))
            {
                return lContext.ValidateCredentials(pSamAccountName, pPassword);
            }
        }

        /// <summary>
        /// The Forms authentication cookie; its ticket carries the account as JSON. With pRememberMe it outlives the
        /// browser session for the configured number of minutes.
        /// </summary>
        public static HttpCookie CreateAuthCookie(string pSamAccountName, string pDomain, bool pIsLocal, bool pRememberMe)
        {
            // Reads the forms settings of Web.config; before that, Mono's FormsAuthentication.Timeout is zero.
            FormsAuthentication.Initialize();
            string lUserData = new JavaScriptSerializer().Serialize(new AuthCookieData(pSamAccountName, pDomain, pIsLocal));
            DateTime lExpiration = DateTime.Now.AddMinutes(pRememberMe ? WebAccessConfig.Cached.AuthCookieTimeout : FormsAuthentication.Timeout.TotalMinutes);
            var lTicket = new FormsAuthenticationTicket(1, pDomain + "\\" + pSamAccountName, DateTime.Now, lExpiration, pRememberMe, lUserData, FormsAuthentication.FormsCookiePath);
            var lCookie = new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(lTicket))
            {
                HttpOnly = true,
                Path = FormsAuthentication.FormsCookiePath
            };
            if (pRememberMe)
            {
                lCookie.Expires = lExpiration;
            }

            return lCookie;
        }
    }
}
