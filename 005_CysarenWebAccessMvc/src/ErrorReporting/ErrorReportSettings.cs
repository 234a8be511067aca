using System.Configuration;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// Saved error report settings of the user.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.Xml)] // This must be public to get deserialized via xml.
    public class ErrorReportSettings
    {
        /// <summary>
        /// Gets or sets the mail address of the user.
        /// </summary>
        public string UserMailAddress { get; set; }
    }
}
