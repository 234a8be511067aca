using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Exceptions;

namespace Cysaren.WebAccessMvc.Models;

/// <summary>
/// Provides functionality to import and to save the users registered in the local XML file.
/// </summary>
public static class UserXmlHandler
{
	/// <summary>
	///   Contains the file name of the xml file.
	///   The file originally was part of the Application folder in Wow64.
	///   But this resulted in a error, if the user was running the application
	///   using the 64 Bit Version.
	/// </summary>
	private static string m_PathToXml = Path.Combine(AppModel.cPathInProgramData, "SpaceObServerWebAccessUsers.xml");

	/// <summary>
	/// Fallback location, read only when the file under the program data folder does not exist;
	/// saving always writes to the program data path, so the next import after any save reads the
	/// new file.
	/// </summary>
	private static string m_OldPathToXml = Path.Combine(AppModel.ApplicationRootPath, "misc", "SpaceObServerWebAccessUsers.xml");

	/// <summary>
	/// Imports all Users which are registered in the local xml file.
	/// The passed Settings for every user are applied.
	/// </summary>
	/// <returns>
	/// A collection of all users which are registered in the local xml file
	/// </returns>
	public static IList<RegisteredUser> ImportAllUsers()
	{
		// Stays empty when deserialization fails, so a malformed file yields an empty list instead
		// of an exception.
		HashSet<RegisteredUser> users = [];

		List<RegisteredUser> result = [];
		string pathToXml = m_PathToXml;

		// A missing file at both locations is not an error: the method returns an empty list and
		// nothing is created.
		if (!File.Exists(pathToXml))
		{
			if (File.Exists(m_OldPathToXml))
			{
				pathToXml = m_OldPathToXml;
			}
			else
			{
				return result;
			}
		}

		XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegisteredUserList));

		using FileStream fileStream = new FileStream(pathToXml, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		using XmlReader reader = XmlReader.Create(fileStream);
		// Only InvalidOperationException is caught, which is what XmlSerializer raises for
		// malformed content; IO errors while opening the file still propagate to the caller.
		try
		{
			RegisteredUserList? registeredUsers = (RegisteredUserList?)xmlSerializer.Deserialize(reader);
			users = registeredUsers?.Items ?? [];
		}
		catch (InvalidOperationException exception)
		{
			EventLogger.WriteException(exception);
		}

		foreach (RegisteredUser lRegisteredUser in users)
		{
			// Guarantees a non-null account name for later string use, such as building per-user
			// folder paths.
			lRegisteredUser.SamAccountName = lRegisteredUser.SamAccountName ?? string.Empty;

			if (lRegisteredUser.Domain == null)
			{
				try
				{
					// The computer domain is null when the machine is not joined to a domain;
					// the computer name then serves as the domain for local accounts.
					lRegisteredUser.Domain = AdHandler.ComputerDomain ?? AdHandler.ComputerName;
				}
				catch (ActiveDirectoryObjectNotFoundException)
				{
					lRegisteredUser.Domain = AdHandler.ComputerName;
				}
			}

			// Duplicates are decided by Sid, not by the HashSet; the first entry in file order
			// wins and later ones are logged and dropped.
			if (result.Any(x => x.Sid == lRegisteredUser.Sid))
			{
				EventLogger.WriteException(new DuplicateSidException($"Found a duplicate Sid while importing the users from the xml. Sid: {lRegisteredUser.Sid}. Removed duplicate."));
			}
			else
			{
				result.Add(lRegisteredUser);
			}
		}

		return result;
	}

	/// <summary>
	/// Saves all passed registered users in the local xml file.
	/// This operation delete the existing file.
	/// </summary>
	/// <param name="pEnumerable">
	/// The Users that should be saved.
	/// </param>
	/// <returns>
	/// True, if the operation was successfull. Otherwisw false.
	/// </returns>
	public static bool SaveAllRegisteredUsers(IEnumerable<RegisteredUser> pEnumerable)
	{
		DebugLog.Log("Start UserXmlHandler SaveAllRegisteredUsers");
		// Refuses to overwrite while another process holds the file, returning false without
		// writing anything.
		if (IsLocked(m_PathToXml))
		{
			return false;
		}

		// Passing the users through a HashSet drops entries the set treats as equal before they
		// are written.
		RegisteredUserList xmlUsers = new RegisteredUserList
		{
			Items = new HashSet<RegisteredUser>(pEnumerable)
		};

		XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegisteredUserList));

		using FileStream fileStream = File.Create(m_PathToXml);
		using XmlWriter writer = XmlWriter.Create(fileStream);
		xmlSerializer.Serialize(writer, xmlUsers);

		DebugLog.Log("End UserXmlHandler SaveAllRegisteredUsers");
		return true;
	}

	/// <summary>
	/// Returns whethter a file are not in used by another process
	/// </summary>
	/// <param name="pFilename">
	///   The Filename that should be checked.
	/// </param>
	/// <returns>
	///   True if the file are locked. Otherwise false.
	/// </returns>
	private static bool IsLocked(string pFilename)
	{
		DebugLog.Log("Start UserXmlHandler.IsLocked");
		if (!File.Exists(pFilename))
		{
			DebugLog.Log("UserXmlHandler.IsLocked : false, because file does not exist");
			return false;
		}

		FileStream? stream = null;
		bool result;
		try
		{
			// Opening for write with FileShare.None fails with IOException whenever any other
			// handle is open, which is taken as "locked"; other exceptions, such as access denied,
			// are not caught.
			stream = new FileStream(pFilename, FileMode.Open, FileAccess.Write, FileShare.None);
			result = false;
		}
		catch (IOException)
		{
			result = true;
		}
		finally
		{
			stream?.Close();
		}

		DebugLog.Log($"End UserXmlHandler.IsLocked {result}");
		return result;
	}
}

/// <summary>
/// Represents a List that will be serialized by the
///  <see cref="System.Xml.Serialization.XmlSerializer"/>
/// </summary>
[Serializable, XmlRoot("Users")]
public class RegisteredUserList
{
	/// <summary>
	///   Initializes a new instance.
	/// </summary>
	public RegisteredUserList()
	{
		// Starts non-null so that a document with no User elements deserializes to an empty set.
		Items = [];
	}

	/// <summary>
	/// Gets or sets all users.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "The XML Serializer needs a Setter to assign the data.")]
	[XmlElement("User")]
	public HashSet<RegisteredUser>? Items { get; set; }
}
