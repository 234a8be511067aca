/*
 * Holds one row of scan results, whose columns are ItemData properties, along with an id, a check
 * state and an associated Scan. GetOrSetPropertyByInfoType gives name-based access to those
 * columns. The InfoType's Name selects a property, a null value reads it and a non-null value
 * replaces it. Name and DisplayPath are inherited from FolderDataBase but are reached the same
 * way. Id, CheckState, Shape, Filtered, CollectACLs and Scan are reached only directly, because
 * the switch has no case for them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Helpers;

namespace Cysaren.WebAccessMvc.Models
{
    /// <summary>
    /// Adding an ItemData column requires a case with the same spelling in
    /// GetOrSetPropertyByInfoType; otherwise any lookup by that name throws.
    /// </summary>
    public class FolderData : FolderDataBase
    {
        public long Id { get; set; }

        public CheckState CheckState { get; set; }

        /// <summary>
        /// Shape is an ItemData like the scan columns but has no switch case, so an InfoType named
        /// Shape makes GetOrSetPropertyByInfoType throw.
        /// </summary>
        public ItemData Shape { get; set; }

        public bool Filtered { get; set; }

        public bool CollectACLs { get; set; }

        /// <summary>
        /// Scan also derives from FolderDataBase, so it carries its own Name, DisplayPath and Type,
        /// separate from this row's.
        /// </summary>
        public Scan Scan { get; set; }

        #region ScanData

        /// <summary>
        /// Every property from here to the end of the region has a case with the same spelling in
        /// GetOrSetPropertyByInfoType.
        /// </summary>
        public ItemData Size { get; set; }

        public ItemData Allocated { get; set; }

        public ItemData Percent { get; set; }

        public ItemData CDSize { get; set; }

        public ItemData Files { get; set; }

        public ItemData Folders { get; set; }

        public ItemData LastChange { get; set; }

        public ItemData LastAccess { get; set; }

        public ItemData CreationDate { get; set; }

        public ItemData Owner { get; set; }

        public ItemData Attributes { get; set; }

        public ItemData FileType { get; set; }

        public ItemData Extension { get; set; }

        public ItemData DisplayPathWithoutName { get; set; }

        public ItemData CompressionRate { get; set; }

        public ItemData Permissions { get; set; }

        public ItemData DirLevel { get; set; }

        public ItemData AverageFileSize { get; set; }

        public ItemData Version { get; set; }

        public ItemData Error { get; set; }

        public ItemData Annotation { get; set; }

        public ItemData Cost { get; set; }

        public ItemData TitleOfScan { get; set; }

        public ItemData CurrentDate { get; set; }

        public ItemData Hardlinks { get; set; }

        public ItemData ADS { get; set; }

        public ItemData MD5 { get; set; }

        public ItemData UserFullName { get; set; }

        public ItemData UserComment { get; set; }

        public ItemData OfficeAuthor { get; set; }
        
        public ItemData OfficeLastSaveDate { get; set; }

        public ItemData SizeChange { get; set; }

        public ItemData FilesChange { get; set; }

        public ItemData SizeChangePercent { get; set; }

        public ItemData SizeChangeLastWeek { get; set; }

        public ItemData SizeChangeLastMonth { get; set; }

        public ItemData PathLength { get; set; }

        public ItemData SHA256 { get; set; }

        public ItemData InheritPermissions { get; set; }

        public ItemData OwnPermissions { get; set; }

        public ItemData LinkTarget { get; set; }

        public ItemData Title { get; set; }

        #endregion  // ScanData

        /// <summary>
        /// Get the value of a special property.
        /// If no new value was passed, then this method
        /// returns the current value, else it returns null.
        /// </summary>
        /// <param name="pInfoType">The name of the Value which should be returned / set.</param>
        /// <param name="pValue">The Value to set.</param>
        /// <returns>The currently set value or null</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "There is no way to make this less complex.")]
        internal ItemData GetOrSetPropertyByInfoType(InfoType pInfoType, ItemData pValue = null)
        {
            // Matching on the InfoType's Name is ordinal and case-sensitive, so a name such as
            // size does not match Size and falls through to the default case.
            switch (pInfoType.Name)
            {
                // Name and DisplayPath are declared in FolderDataBase and are handled here exactly
                // like the scan columns.
                case "Name":
                    // A null pValue means read. The current value is returned, and that value may
                    // itself be null, so a null result cannot tell a read of an empty column from
                    // a write.
                    if (pValue == null) return Name;
                    // A non-null pValue replaces the property and breaks out to the shared return
                    // of null. Because null means read, this method can never clear a property.
                    Name = pValue;
                    break;
                case "DisplayPath":
                    if (pValue == null) return DisplayPath;
                    DisplayPath = pValue;
                    break;
                // Example: an InfoType named Size with no value returns the current Size; the same
                // InfoType with a value v sets Size to v and returns null.
                case "Size":
                    if (pValue == null) return Size;
                    Size = pValue;
                    break;
                case "Allocated":
                    if (pValue == null) return Allocated;
                    Allocated = pValue;
                    break;
                case "Percent":
                    if (pValue == null) return Percent;
                    Percent = pValue;
                    break;

                case "CDSize":
                    if (pValue == null) return CDSize;
                    CDSize = pValue;
                    break;
                case "Files":
                    if (pValue == null) return Files;
                    Files = pValue;
                    break;
                case "Folders":
                    if (pValue == null) return Folders;
                    Folders = pValue;
                    break;
                case "LastChange":
                    if (pValue == null) return LastChange;
                    LastChange = pValue;
                    break;
                case "LastAccess":
                    if (pValue == null) return LastAccess;
                    LastAccess = pValue;
                    break;
                case "CreationDate":
                    if (pValue == null) return CreationDate;
                    CreationDate = pValue;
                    break;
                case "Owner":
                    if (pValue == null) return Owner;
                    Owner = pValue;
                    break;
                case "Attributes":
                    if (pValue == null) return Attributes;
                    Attributes = pValue;
                    break;
                case "FileType":
                    if (pValue == null) return FileType;
                    FileType = pValue;
                    break;
                case "Extension":
                    if (pValue == null) return Extension;
                    Extension = pValue;
                    break;
                case "DisplayPathWithoutName":
                    if (pValue == null) return DisplayPathWithoutName;
                    DisplayPathWithoutName = pValue;
                    break;
                case "CompressionRate":
                    if (pValue == null) return CompressionRate;
                    CompressionRate = pValue;
                    break;
                case "Permissions":
                    if (pValue == null) return Permissions;
                    Permissions = pValue;
                    break;
                case "DirLevel":
                    if (pValue == null) return DirLevel;
                    DirLevel = pValue;
                    break;
                case "AverageFileSize":
                    if (pValue == null) return AverageFileSize;
                    AverageFileSize = pValue;
                    break;
                case "Version":
                    if (pValue == null) return Version;
                    Version = pValue;
                    break;
                case "Error":
                    if (pValue == null) return Error;
                    Error = pValue;
                    break;
                case "Annotation":
                    if (pValue == null) return Annotation;
                    Annotation = pValue;
                    break;
                case "Cost":
                    if (pValue == null) return Cost;
                    Cost = pValue;
                    break;
                // TitleOfScan and Title are separate properties, and the whole name must match, so
                // each name selects only its own property.
                case "TitleOfScan":
                    if (pValue == null) return TitleOfScan;
                    TitleOfScan = pValue;
                    break;
                case "CurrentDate":
                    if (pValue == null) return CurrentDate;
                    CurrentDate = pValue;
                    break;
                case "Hardlinks":
                    if (pValue == null) return Hardlinks;
                    Hardlinks = pValue;
                    break;
                case "ADS":
                    if (pValue == null) return ADS;
                    ADS = pValue;
                    break;
                case "MD5":
                    if (pValue == null) return MD5;
                    MD5 = pValue;
                    break;
                case "UserFullName":
                    if (pValue == null) return UserFullName;
                    UserFullName = pValue;
                    break;
                case "UserComment":
                    if (pValue == null) return UserComment;
                    UserComment = pValue;
                    break;
                case "OfficeAuthor":
                    if (pValue == null) return OfficeAuthor;
                    OfficeAuthor = pValue;
                    break;
                case "OfficeLastSaveDate":
                    if (pValue == null) return OfficeLastSaveDate;
                    OfficeLastSaveDate = pValue;
                    break;
                // The change columns follow the same read-or-write pattern. Nothing is computed
                // here; the method only stores and returns what callers pass in.
                case "SizeChange":
                    if (pValue == null) return SizeChange;
                    SizeChange = pValue;
                    break;
                case "FilesChange":
                    if (pValue == null) return FilesChange;
                    FilesChange = pValue;
                    break;
                case "SizeChangePercent":
                    if (pValue == null) return SizeChangePercent;
                    SizeChangePercent = pValue;
                    break;
                case "SizeChangeLastWeek":
                    if (pValue == null) return SizeChangeLastWeek;
                    SizeChangeLastWeek = pValue;
                    break;
                case "SizeChangeLastMonth":
                    if (pValue == null) return SizeChangeLastMonth;
                    SizeChangeLastMonth = pValue;
                    break;
                case "PathLength":
                    if (pValue == null) return PathLength;
                    PathLength = pValue;
                    break;
                case "SHA256":
                    if (pValue == null) return SHA256;
                    SHA256 = pValue;
                    break;
                case "InheritPermissions":
                    if (pValue == null) return InheritPermissions;
                    InheritPermissions = pValue;
                    break;
                case "OwnPermissions":
                    if (pValue == null) return OwnPermissions;
                    OwnPermissions = pValue;
                    break;
                case "LinkTarget":
                    if (pValue == null) return LinkTarget;
                    LinkTarget = pValue;
                    break;
                case "Title":
                    if (pValue == null) return Title;
                    Title = pValue;
                    break;
                // Any name without a case throws InvalidArgumentException with the unmatched name
                // in its message, including Shape and non-ItemData members such as Id.
                default:
                    throw new InvalidArgumentException("Could not match the passed InfoType: " + pInfoType.Name);
            }
            // Reached only after a write, since every read returns inside its own case.
            return null;
        }
    }
}
