using System.Collections.Generic;

namespace Cysaren.WebAccessMvc.ErrorReporting
{
    /// <summary>
    /// A delegate to call for built in the additional information of the ExceptionReportFile.
    /// </summary>
    /// <returns>A dictionary with the additional information.</returns>
    public delegate IDictionary<string, string> ErrorReportAdditionalInformationCallback();
}
