/*
 * Holds an account name, domain and local-account flag. The two strings map to XML attributes;
 * IsLocalAccount has no XML attribute mapping, so XmlSerializer writes it as a child element.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Interfaces;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Classes
{
    [Serializable]
    public class AuthCookieData : IAuthCookieData
    {
        public AuthCookieData(string pSamAccountName, string pDomain, bool pIsLocal)
        {
            SamAccountName = pSamAccountName;
            Domain = pDomain;
            IsLocalAccount = pIsLocal;
        }

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor; properties stay at their
        /// defaults until set.
        /// </summary>
        public AuthCookieData()
        {
        }

        [XmlAttribute("SamAccountName")]
        public string SamAccountName { get; set; }

        [XmlAttribute("Domain")]
        public string Domain { get; set; }

        public bool IsLocalAccount { get; set; }
    }
}
