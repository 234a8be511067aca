using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Exceptions;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Service;

/// <summary>
///   Provides globally functionality with the <see cref="File"/> class.
/// </summary>
public static class FileService
{
	/// <summary>
	///   Bool Converter witch are used to generate a Filename based on the
	///   passed informations.
	/// </summary>
	private enum BoolConverter { False = 0, True = 1 }

	/// <summary>
	///   Contains all supported suffixes.
	/// </summary>
	private static List<string> cSuffixes = [
			"csv",
			"xlsx",
			"txt",
			"pdf",
			"html"
		];

	/// <summary>
	///   Generates a FileName based on the passed informations.
	/// </summary>
	/// <param name="pOleService">
	///   The <see cref="OleService"/> which are used by the user.
	/// </param>
	/// <param name="pType">
	///   The Type as <see cref="string"/>.
	/// </param>
	/// <param name="pSuffix">
	///   The Suffix as <see cref="string"/>.
	/// </param>
	/// <param name="pInfoTypes"></param>
	/// <returns></returns>
	public static FileServicePaths GenerateFileName(OleService pOleService, string pSamAccountName, string pType, string pSuffix, InfoType[]? pInfoTypes = null)
	{
		StringBuilder hashedNameBuilder = new();
		StringBuilder webPathBuilder = new();
		StringBuilder pathBuilder = new();

		bool isImage;
		// The suffix must name a member of either export enum; image formats are checked first and
		// decide the image or file folder.
		if (!Enum.TryParse(pSuffix, out AppModel.ImageExportExtensions _))
		{
			if (!Enum.TryParse(pSuffix, out AppModel.FileExportExtensions _))
			{
				throw new InvalidSuffixException(
					string.Format(
						CultureInfo.InvariantCulture,
						"The passed suffix {0} is not declared to a list or image format.",
						pSuffix));
			}

			isImage = false;
		}
		else
		{
			isImage = true;
		}

		////  Server path
		var prefixedPath = (isImage ? AppModel.ImagePath : AppModel.FilePath) + "\\" + pSamAccountName + "\\";

		pathBuilder.Append(prefixedPath);
		webPathBuilder.Append((isImage ? AppModel.RelativeImagePath : AppModel.RelativeFilePath) + "/" + pSamAccountName + "/");

		//// Don't change sorting of hashing vars
		hashedNameBuilder.Append(pOleService.PathId);
		hashedNameBuilder.Append(pType.ToString(CultureInfo.InvariantCulture));
		hashedNameBuilder.Append(pOleService.Locale);
		hashedNameBuilder.Append(pOleService.Decimals.ToString(CultureInfo.InvariantCulture));
		hashedNameBuilder.Append(pOleService.SizeUnit);
		hashedNameBuilder.Append(pOleService.ViewType);
		hashedNameBuilder.Append(!pOleService.GroupExtensionsByFileType ?
			((int)BoolConverter.False).ToString(CultureInfo.InvariantCulture) :
			((int)BoolConverter.True).ToString(CultureInfo.InvariantCulture));

		hashedNameBuilder.Append(!pOleService.ThreeD ?
			((int)BoolConverter.False).ToString(CultureInfo.InvariantCulture) :
			((int)BoolConverter.True).ToString(CultureInfo.InvariantCulture));

		hashedNameBuilder.Append(!pOleService.ShowTotalDiskSpace ?
			((int)BoolConverter.False).ToString(CultureInfo.InvariantCulture) :
			((int)BoolConverter.True).ToString(CultureInfo.InvariantCulture));

		hashedNameBuilder.Append(!pOleService.ShowZero ?
			((int)BoolConverter.False).ToString(CultureInfo.InvariantCulture) :
			((int)BoolConverter.True).ToString(CultureInfo.InvariantCulture));

		hashedNameBuilder.Append(!pOleService.ChartHistoryEqualizeSeries ?
			((int)BoolConverter.False).ToString(CultureInfo.InvariantCulture) :
			((int)BoolConverter.True).ToString(CultureInfo.InvariantCulture));

		hashedNameBuilder.Append(pOleService.HistoryIntervalBegin);
		hashedNameBuilder.Append(pOleService.HistoryIntervalEnd);

		if (!isImage)
		{
			// Sort order only affects list exports, so it is left out of image names and one chart
			// file serves every sort order.
			hashedNameBuilder.Append("-" + pOleService.SortTree.ToString() + "-");
		}

		foreach (var filterExtension in pOleService.FilterExtensions)
		{
			// "*" and "*." would both become empty after character removal, so they get distinct
			// tokens to keep their names apart.
			if (filterExtension == "*")
			{
				hashedNameBuilder.Append("all-ext");
			}
			else if (filterExtension == "*.")
			{
				hashedNameBuilder.Append("none-ext");
			}
			else
			{
				hashedNameBuilder.Append(RemoveUnwantedCharsForFilename(filterExtension));
			}
		}

		// The placeholder keeps an unset user filter distinct from a filter value, though a set
		// filter always forces hashing below.
		hashedNameBuilder.Append(pOleService.FilterUser ?? "user-false");

		if (pInfoTypes != null)
		{
			foreach (InfoType lInfoType in pInfoTypes)
			{
				if (lInfoType.Selected)
				{
					hashedNameBuilder.Append(lInfoType.Name);
				}
			}
		}

		if (pType == AppModel.ChartTypes.treemap.ToString())
		{
			hashedNameBuilder.Append((int)pOleService.TreeMapAdditionalOptions);
		}

		if (isImage)
		{
			hashedNameBuilder.Append(pOleService.ImageHeight.ToString(CultureInfo.InvariantCulture));
			hashedNameBuilder.Append(pOleService.ImageWidth.ToString(CultureInfo.InvariantCulture));
		}

		// The readable key is replaced by a hash when it grows too long or when multiple
		// extensions or a user filter could produce ambiguous or unsafe text.
		if (hashedNameBuilder.Length > Constants.FilenameThresholdForHash ||
			pOleService.FilterExtensions.Count > 1 ||
			pOleService.FilterUser != null)
		{
			var hashedName = AppModel.CreateHashedFilename(hashedNameBuilder.ToString());

			hashedNameBuilder = new StringBuilder();
			hashedNameBuilder.Append(hashedName);
		}

		//// Suffix
		hashedNameBuilder.Append("." + pSuffix);

		return new FileServicePaths
		{
			FilePath = pathBuilder.ToString() + hashedNameBuilder.ToString(),
			WebPath = webPathBuilder.ToString() + hashedNameBuilder.ToString()
		};
	}

	/// <summary>
	///   Deletes the User folder and its content within the upload directory.
	///   The passed value are represented by the <see cref="Models.MembershipUser.DirName"/>
	///   property.
	///   If files are present in the directory, all files and the directory itself are deleted.
	///   The directory cannot be restored.
	/// </summary>
	/// <param name="pDirName">
	///   The directory that shuld be deleted.
	/// </param>
	public static void DeleteUserFolder(string pDirName)
	{
		DeleteFolder(Path.Combine(AppModel.FilePath, pDirName));
		DeleteFolder(Path.Combine(AppModel.ImagePath, pDirName));
	}

	/// <summary>
	///   Deletes the content of a user folder within the upload directory.
	///   The passed value are represented by the <see cref="Models.MembershipUser.DirName"/>
	///   property.
	/// </summary>
	/// <param name="pDirName">
	///   The directory that should be deleted.
	/// </param>
	public static void DeleteFilesInUserFolder(string pDirName)
	{
		DeleteFilesInFolder(Path.Combine(AppModel.FilePath, pDirName));
		DeleteFilesInFolder(Path.Combine(AppModel.ImagePath, pDirName));
	}

	/// <summary>
	///   Deletes all files in the passed folder.
	/// </summary>
	/// <param name="pPath">
	///   The Path to the directory that should be deleted.
	/// </param>
	private static void DeleteFilesInFolder(string pPath)
	{
		if (Directory.Exists(pPath))
		{
			try
			{
				DirectoryInfo directoryInfo = new(pPath);

				// Only top-level files are removed; subfolders and their files remain. An
				// IOException stops the loop, leaving later files in place.
				foreach (var file in directoryInfo.GetFiles())
				{
					file.Delete();
				}
			}
			catch (IOException exception)
			{
				EventLogger.WriteException(exception);
			}
		}
	}

	/// <summary>
	///   Deletes all folders and its content within the upload directory.
	///   If files are present in the directory, all files and the directory itself are deleted.
	///   The directories cannot be restored.
	/// </summary>
	public static void DeleteFolders()
	{
		DeleteFolder(AppModel.FilePath);
		DeleteFolder(AppModel.ImagePath);
	}

	/// <summary>
	///   Deletes the passed folder and its content within the upload directory.
	///   If files are present in the directory, all files and the directory itself are deleted.
	///   The directory cannot be restored.
	/// </summary>
	/// <param name="pPath">
	///   The Path to the directory that should be deleted.
	/// </param>
	private static void DeleteFolder(string pPath)
	{
		if (Directory.Exists(pPath))
		{
			try
			{
				// Recursive delete removes subfolders too; only IOException is logged, while
				// permission errors propagate.
				Directory.Delete(pPath, true);
			}
			catch (IOException exception)
			{
				EventLogger.WriteException(exception);
			}
		}
	}

	/// <summary>
	///   Create the containing directory for the File servces.
	/// </summary>
	public static void CreateContainerDirectory()
	{
		CreateDirectory(AppModel.FilePath);
		CreateDirectory(AppModel.ImagePath);
	}

	/// <summary>
	///   Creates the passed directory, if it does not exist.
	/// </summary>
	/// <param name="pPath">
	/// The path of the directory that should be created.
	/// </param>
	private static void CreateDirectory(string pPath)
	{
		if (Directory.Exists(pPath))
		{
			return;
		}

		DirectoryInfo directory = new(pPath);
		directory.Create();
	}

	/// <summary>
	///   Creates the Directory for the passed account.
	/// </summary>
	/// <param name="pContainerPath">
	/// Where the root files should reside.
	/// </param>
	/// <param name="pSamAccountName">
	/// The account where files should be filed.
	/// </param>
	public static void CreateDirectoryForUserAccount(string pContainerPath, string pSamAccountName)
	{
		// The account name becomes a path segment unchanged, so it must not contain path
		// separators or a rooted path.
		var path = Path.Combine(
			pContainerPath,
			pSamAccountName);

		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
	}

	/// <summary>
	///   Provides functionality to remove unwanted chars, which should not be
	///   in the filename.
	/// </summary>
	/// <param name="pName">
	///   The name that should be refactored.
	/// </param>
	/// <returns>
	///   The refactored string.
	/// </returns>
	private static string RemoveUnwantedCharsForFilename(string pName)
	{
		// Only these four characters are stripped; other characters invalid in file names pass
		// through.
		pName = pName.Replace("*", string.Empty);
		pName = pName.Replace(".", string.Empty);
		pName = pName.Replace("(", string.Empty);
		pName = pName.Replace(")", string.Empty);

		return pName;
	}

	/// <summary>
	/// Validates wether the passed suffix is valid.
	/// </summary>
	/// <param name="pSuffix">
	/// The suffx that should be validated.
	/// </param>
	public static void ValidateSuffix(string pSuffix)
	{
		// The comparison is case-sensitive, so "CSV" is rejected; this list is separate from the
		// enums used by GenerateFileName.
		if (!cSuffixes.Contains(pSuffix))
		{
			throw new InvalidSuffixException();
		}
	}

	/// <summary>
	///   Provides functionality to call a programm silently
	/// </summary>
	/// <param name="pPath">
	///   The full File Path to the executable.
	/// </param>
	/// <param name="pArgs">
	///   The arguments that should be passed to the process.
	/// </param>
	public static int CallExecutable(string pPath, string pArgs)
	{
		if (!File.Exists(pPath))
		{
			throw new FileNotFoundException(string.Format(
				CultureInfo.InvariantCulture,
				Resources.Site.CannotFindSoSAtPath,
				pPath));
		}

		int result;

		using (Process process = new())
		{
			// UseShellExecute must be false for output redirection; the output is never read, so a
			// child that writes a lot could fill the pipe and block WaitForExit.
			process.StartInfo.UseShellExecute = false;

			process.StartInfo.RedirectStandardOutput = true;

			process.StartInfo.FileName = pPath;

			process.StartInfo.Arguments = pArgs;
			process.StartInfo.CreateNoWindow = true;

			process.StartInfo.RedirectStandardOutput = true;

			process.Start();
			// Waits without a timeout, so a child that hangs blocks the calling request
			// indefinitely.
			process.WaitForExit();
			result = process.ExitCode;

			process.Close();
		}

		return result;
	}
}

/// <summary>
///   Represents a app file and its relative path to the webserver.
/// </summary>
public class FileServicePaths
{
	/// <summary>
	///   Gets or sets the path to the file.
	/// </summary>
	public string FilePath { get; set; }

	/// <summary>
	///   Gets or sets the relative path to the webserver.
	/// </summary>
	public string WebPath { get; set; }
}
