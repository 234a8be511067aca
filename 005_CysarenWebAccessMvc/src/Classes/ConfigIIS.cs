/*
 * Holds IIS hosting settings that map to XML attributes, and builds the site's base and admin URLs
 * from them. GetUri joins Protocol, the host name (or Address when there is none), Port and an
 * optional AppName. GetUriAdminBackend builds on that result. A malformed URL is logged, then
 * rethrown with a formatted message.
 */
using System;
using System.Globalization;
using System.Net;
using System.Xml.Serialization;
using Resources;

namespace Cysaren.WebAccessMvc.Classes;

[Serializable]
public class ConfigIIS
{
    [XmlAttribute("installDir")]
    public string InstallDir
    {
        get;
        set;
    }

    [XmlIgnore]
    public bool CustomWebsite
    {
        // Reading throws unless the stored text parses as a boolean, for example when it is null;
        // writing always stores "True" or "False".
        get => bool.Parse(CustomWebsiteXml);
        set => CustomWebsiteXml = value.ToString(CultureInfo.InvariantCulture);
    }

    [XmlAttribute("customWebsite")]
    public string CustomWebsiteXml
    {
        get;
        set;
    }

    [XmlAttribute("webSiteName")]
    public string WebSiteName
    {
        get;
        set;
    }

    [XmlAttribute("webSiteId")]
    public long WebSiteId
    {
        get;
        set;
    }

    [XmlAttribute("appName")]
    public string AppName
    {
        get;
        set;
    }

    public const string cNonRoutableMetaAddress = "0.0.0.0";
    private string m_Address;

    [XmlAttribute("address")]
    public string Address
    {
        get => m_Address;
        set
        {

            // Unparseable text and the all-zero meta address both become null, so only a concrete
            // IP is kept, in IPAddress's own text form.
            if (!IPAddress.TryParse(value, out var ip) || (value == cNonRoutableMetaAddress))
            {
                m_Address = null;
            }
            else
            {
                m_Address = ip.ToString();
            }
        }
    }

    [XmlAttribute("port")]
    public string Port
    {
        get;
        set;
    }

    [XmlAttribute("hostName")]
    public string HostName
    {
        get;
        set;
    }

    [XmlAttribute("appPool")]
    public string AppPool
    {
        get;
        set;
    }

    public string Protocol
    {
        get;
        set;
    }

    public Uri GetUri()
    {
        var host = HostName;
        if (string.IsNullOrEmpty(host))
        {
            host = Address;
        }

        var url = Protocol + "://" + host + ":" + Port + "/";
        if (!string.IsNullOrEmpty(AppName))
        {
            url = url + AppName + "/";
        }

        try
        {
            return new Uri(url);
        }
        catch (UriFormatException ufe)
        {
            // The original exception is kept as the inner exception.
            var msg = string.Format(CultureInfo.InvariantCulture, Site.TheUrIHasAnInvalidFormat, url);
            EventLogger.Write(msg, System.Diagnostics.EventLogEntryType.Error);
            throw new UriFormatException(msg, ufe);
        }
    }

    public Uri GetUriAdminBackend()
    {
        var url = GetUri().ToString().TrimEnd(new char[] { '/' }) + "/admin";

        try
        {
            return new Uri(url);
        }
        catch (UriFormatException ufe)
        {
            var msg = string.Format(CultureInfo.InvariantCulture, Site.TheUrIHasAnInvalidFormat, url);
            EventLogger.Write(msg, System.Diagnostics.EventLogEntryType.Error);
            throw new UriFormatException(msg, ufe);
        }
    }
}
