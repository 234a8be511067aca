using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Service;

[XmlRoot("GlobalOptions")]
public class GlobalOptions
{
	/// <summary>
	/// Set only by ReadXml and stays null until it has run; a failed validation still leaves the
	/// loaded instance here.
	/// </summary>
	private static GlobalOptions? m_Config;

	private string m_AppVersion;

	[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter necessary for serialization.")]
	[XmlArray("FileTypes")]
	[XmlArrayItem("Item")]
	public List<FileTypeGroup> FileGroups { get; set; }

	/// <summary>
	///   Gets the GlobalOption Config
	///   This won't be serialized.
	/// </summary>
	public static GlobalOptions? Config => m_Config;

	/// <summary>
	///   Gets or sets the app version which are used by the spaceobserver.
	/// </summary>
	[XmlAttribute]
	public string AppVersion
	{
		get => m_AppVersion;
		set
		{
			// A version without a dot is padded, e.g. "7" becomes "7.0", because Version.Parse
			// rejects a single component; a null value throws here.
			var convertedValue = value;
			var splittedValue = convertedValue.Split('.');

			if (splittedValue.Length == 1)
			{
				convertedValue = splittedValue[0] + ".0";
			}

			m_AppVersion = convertedValue;
		}
	}

	/// <summary>
	///   Initializes a new instance of the <see cref="GlobalOptions"/> class.
	///   XmlSerializer wants a default Constructor.
	/// </summary>
	public GlobalOptions()
	{
	}

	public static void CreateIfNotExist(OleService pOleService)
	{
		var rootPath = Path.GetDirectoryName(pOleService.FullPathToSpaceObServerExe);

		var globalOptionsPath = Path.Combine(rootPath, "GlobalOptions.config");

		// An empty file is created first so that the length check below covers both a missing and
		// an empty file.
		if (!File.Exists(globalOptionsPath))
		{
			FileStream? fileStream = null;
			try
			{
				fileStream = File.Create(globalOptionsPath);
			}
			catch (IOException exception)
			{
				EventLogger.WriteException(exception);
			}
			finally
			{
				fileStream?.Dispose();
			}
		}

		FileInfo globalOptionsFileInfo = new(globalOptionsPath);

		// The executable is asked to write its current settings into the empty file, or the missing
		// one when it could not be created; the call waits for it to exit and the exit code is
		// ignored.
		if (!globalOptionsFileInfo.Exists || globalOptionsFileInfo.Length == 0)
		{
			FileService.CallExecutable(
				pOleService.FullPathToSpaceObServerExe,
				"/SAVESETTINGS /NOGUI");
		}
	}

	/// <summary>
	///   Reads the passed file as <see cref="GlobalOptions"/>
	/// </summary>
	/// <param name="pOleService">
	/// The external proccess as <see cref="OleService"/>
	/// </param>
	public static void ReadXml(OleService pOleService)
	{
		CreateIfNotExist(pOleService);

		var rootPath = Path.GetDirectoryName(pOleService.FullPathToSpaceObServerExe);

		var fileName = Path.Combine(rootPath, "GlobalOptions.config");

		using FileStream fileStream = new(fileName, FileMode.Open, FileAccess.Read);
		XmlSerializer xmlSerializer = new(typeof(GlobalOptions));
		using XmlReader reader = XmlReader.Create(fileStream);
		// Deserialize returns null for an empty document only in theory; the null-forgiving access
		// below assumes a non-null result.
		m_Config = (GlobalOptions?)xmlSerializer.Deserialize(reader);

		if (!AppVersionIsValid(m_Config!.AppVersion))
		{
			throw new GlobalOptionsException(
				string.Format(
					CultureInfo.InvariantCulture,
					Resources.Site.MinimumAppVersionOfFileRequired,
					Constants.cValidMinimumGlobalOptionsAppVersion,
					fileName));
		}

		// A document without a FileTypes element leaves FileGroups null.
		if (m_Config.FileGroups == null || m_Config.FileGroups.Count == 0)
		{
			throw new GlobalOptionsException(
				string.Format(
					CultureInfo.InvariantCulture,
					Resources.Site.CouldNotFindExtensionGroupsInFile,
					fileName));
		}
	}

	/// <summary>
	/// Returns whether the version of the SpaceObserver are equal or higher than the
	/// Valid minimum global option version
	/// </summary>
	/// <param name="pVersion">
	/// The version string
	/// </param>
	/// <returns>
	/// True if equals or higher. Otherwise false.
	/// </returns>
	public static bool AppVersionIsValid(string pVersion)
	{
		Classes.DebugLog.Log("Start GlobalOptions.AppVersionIsValid");

		Classes.DebugLog.Log($"{nameof(Constants.cValidMinimumGlobalOptionsAppVersion)}: {Constants.cValidMinimumGlobalOptionsAppVersion}");
		Classes.DebugLog.Log($"Current Version: {pVersion}");

		var required = Version.Parse(Constants.cValidMinimumGlobalOptionsAppVersion);
		// Throws FormatException for an unparsable version string, rather than returning false.
		var current = Version.Parse(pVersion);

		Classes.DebugLog.Log("End GlobalOptions.AppVersionIsValid");
		// Equal versions pass, e.g. required 7.0 and current 7.0 yields true; Version compares
		// numerically, so 10.0 is higher than 9.1.
		return required.CompareTo(current) <= 0;
	}
}

public class FileTypeGroup
{
	public string Caption { get; set; }

	public string Description { get; set; }

	public string ExtensionForIcon { get; set; }

	[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "The setter will be needed for the serialization")]
	[XmlArray("Patterns")]
	[XmlArrayItem("Item")]
	public List<string> Patterns { get; set; }
}
