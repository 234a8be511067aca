using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Interfaces;

namespace Cysaren.WebAccessMvc.Models;

/// <summary>
/// Represents a user which are registed in the local xml file.
/// This kind of the user grants granular access to the tool.
/// </summary>
[Serializable]
public class RegisteredUser : AdUser, IRegisteredUser
{
	/// <summary>Backing value for the <see cref="Timestamp" /> property.</summary>
	private DateTime m_Timestamp;

	/// <summary>Backing value for the <see cref="ShowUserDataOnly" /> property.</summary>
	private bool m_ShowUserDataOnly;

	/// <summary>
	/// Gets or sets the Timespan when the user was accepted via sAMAccountName and Password.
	/// </summary>
	[XmlIgnore]
	public DateTime Timestamp
	{
		get => m_Timestamp;

		set => m_Timestamp = value;
	}

	/// <summary>
	/// Gets or sets the Timestamp as xml string value.
	/// </summary>
	[XmlAttribute("timestamp")]
	public string TimestampXml
	{
		// Fixed invariant format keeps the file readable regardless of the server culture, e.g.
		// "2024-03-05 14:07:00"; seconds are kept, fractions are lost.
		get => Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		// ParseExact throws FormatException on any other layout, which the importer reports as
		// InvalidOperationException from the serializer.
		set => m_Timestamp = DateTime.ParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Gets the Timestamp as in the CurrentCulture defined string representation.
	/// </summary>
	public string TimestampFormatted =>
		m_Timestamp == DateTime.MinValue ?
			string.Empty :
			m_Timestamp.ToString("f", CultureInfo.CurrentCulture);

	/// <summary>
	/// Gets or sets Value whether the user has non-full permissions.
	/// </summary>
	[XmlIgnore]
	public bool ShowUserDataOnly
	{
		get => m_ShowUserDataOnly;
		set => m_ShowUserDataOnly = value;
	}

	/// <summary>
	/// Gets or sets the ShowUserDataOnly property as xml string value.
	/// </summary>
	[SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "This is string property is an patch. 'False / True' with an upper case letter cannot be deserialized")]
	[XmlAttribute("ShowUserDataOnly")]
	public string ShowUserDataOnlyXml
	{
		// XmlSerializer accepts only lower-case "true"/"false" for xs:boolean, so the value is
		// written in lower case and exposed as a string.
		get => m_ShowUserDataOnly.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture);

		set
		{
			if (bool.TryParse(value, out var result))
			{
				m_ShowUserDataOnly = result;
			}
			else
			{
				// An unparsable value falls back to the restricted setting rather than granting
				// full data access.
				m_ShowUserDataOnly = true;
			}
		}
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RegisteredUser" /> class.
	/// The xml deserializer wants a default constructor.
	/// </summary>
	public RegisteredUser()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RegisteredUser" /> class.
	/// </summary>
	/// <param name="pAdUser">
	///   The Account information of the Active directory
	///   which are tgo be used in the web application.
	/// </param>
	public RegisteredUser(IAdUser pAdUser, DateTime pTimestamp)
	{
		Timestamp = pTimestamp;
		AccountExists = pAdUser.AccountExists;
		AdAccountType = pAdUser.AdAccountType;
		DisplayName = pAdUser.DisplayName;
		Domain = pAdUser.Domain;
		IsLocalAccount = pAdUser.IsLocalAccount;

		foreach (IAdGroup group in pAdUser.Groups)
		{
			Groups.Add(group);
		}

		NetBiosName = pAdUser.NetBiosName;
		SamAccountName = pAdUser.SamAccountName;
		Sid = pAdUser.Sid;
	}

	/// <summary>
	/// A user counts toward the license while the last accepted login is at most 30 days old; a
	/// never-set timestamp (DateTime.MinValue) therefore never counts.
	/// </summary>
	public bool ConsumesALicense() => m_Timestamp.AddDays(30) >= DateTime.Now;
}
