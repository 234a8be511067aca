/*
 * Adds a timestamp with XML and formatted string forms, plus a license-consumption check.
 */
using System;

namespace Cysaren.WebAccessMvc.Interfaces
{
    public interface IRegisteredUser : IAdUser
    {
        DateTime Timestamp { get; set; }

        string TimestampXml { get; set; }

        string TimestampFormatted { get; }

        bool ConsumesALicense();
    }
}
