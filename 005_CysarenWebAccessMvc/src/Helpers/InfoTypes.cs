/*
 * Groups six sbyte-backed enums, each numbering a set of item properties such as size, dates,
 * owner and permissions for a different listing. Each enum has its own numbering, so a member name
 * shared across enums usually maps to different numbers. For example, Size is 2 in Details, 3 in
 * Duplicates and 1 in the other four. A value must therefore never be cast from one enum to
 * another.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Cysaren.WebAccessMvc.Helpers
{
    /// <summary>
    /// This class is just a collection of different enum types.
    /// These are defined here to avoid having them spread around in other classes.
    /// </summary>
    public static class InfoTypes
    {
        // ReSharper disable InconsistentNaming
        [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Actions must be Methods given by the Framework.")]
        // ReSharper restore InconsistentNaming
        [Flags]
        public enum Details : sbyte
        {
            /// <summary>
            /// Every value is set explicitly, so reordering members keeps each number. Renumbering
            /// a member changes what any integer cast back to Details resolves to.
            /// </summary>
            Name = 0,
            DisplayPath = 1,
            Size = 2,
            Allocated = 3,
            Percent = 4,
            NameDetail = 5,
            /// <summary>
            /// No member holds 6: numbering jumps from NameDetail = 5 to Files = 7, so casting 6
            /// yields an unnamed Details value.
            /// </summary>
            Files = 7,
            Folders = 8,
            LastChange = 9,
            LastAccess = 10,
            CreationDate = 11,
            Owner = 12,
            Attributes = 13,
            FileType = 14,
            Extension = 15,
            DisplayPathWithoutName = 16,
            CompressionRate = 17,
            Permissions = 18,
            DirLevel = 19,
            AverageFileSize = 20,
            Version = 21,
            Error = 22,
            Annotation = 23,
            Cost = 24,
            Title = 25,
            CurrentDate = 26,
            Hardlinks = 27,
            ADS = 28,
            MD5 = 29,
            UserFullName = 30,
            UserComment = 31,
            OfficeAuthor = 32,
            OfficeLastSaveDate = 33,
            SizeChange = 34,
            SizeChangePercent = 35,
            SizeChangeLastWeek = 36,
            SizeChangeLastMonth = 37,
            PathLength = 38,
            SHA256 = 39,
            InheritPermissions = 40,
            OwnPermissions = 41,
            LinkTarget = 42,
            FilesChange = 43,
            /// <summary>
            /// The signed sbyte backing lets Unknown sit at -1, below the 0..43 range of the other
            /// members. New members must stay within sbyte's -128..127.
            /// </summary>
            Unknown = -1,
        }

        /// <summary>
        /// Numbered contiguously from 0 to 8, starting with name and path and then size, dates,
        /// owner and hard links.
        /// </summary>
        public enum Duplicates : sbyte
        {
            Name = 0,
            DisplayPathWithoutName = 1,
            DisplayPath = 2,
            Size = 3,
            Allocated = 4,
            LastChange = 5,
            LastAccess = 6,
            Owner = 7,
            Hardlinks = 8,
        }

        /// <summary>
        /// Numbered contiguously from 0 to 6. Description occurs in no other enum of this class.
        /// </summary>
        public enum Extensions : sbyte
        {
            Name = 0,
            Size = 1,
            Allocated = 2,
            Percent = 3,
            Files = 4,
            SizeChange = 5,
            Description = 6,
        }

        /// <summary>
        /// Numbered contiguously from 0 to 19. CDSize occurs in no other enum of this class.
        /// </summary>
        public enum OverViewPanel : sbyte
        {
            Name = 0,
            Size = 1,
            Allocated = 2,
            CDSize = 3,
            Files = 4,
            Folders = 5,
            LastChange = 6,
            LastAccess = 7,
            Owner = 8,
            CompressionRate = 9,
            Permissions = 10,
            AverageFileSize = 11,
            Cost = 12,
            Title = 13,
            SizeChange = 14,
            SizeChangePercent = 15,
            SizeChangeLastWeek = 16,
            SizeChangeLastMonth = 17,
            PathLength = 18,
            LinkTarget = 19,
        }

        /// <summary>
        /// Numbered contiguously from 0 to 11. It shares names with Details but not their numbers:
        /// FileType is 5 here and 14 in Details.
        /// </summary>
        public enum Top : sbyte
        {
            Name = 0,
            Size = 1,
            Allocated = 2,
            LastChange = 3,
            LastAccess = 4,
            FileType = 5,
            CreationDate = 6,
            Owner = 7,
            Attributes = 8,
            DisplayPathWithoutName = 9,
            Permissions = 10,
            Version = 11,
        }

        /// <summary>
        /// Numbered contiguously from 0 to 7. UserFullName and UserComment are 6 and 7 here but 30
        /// and 31 in Details.
        /// </summary>
        public enum Users : sbyte
        {
            Name = 0,
            Size = 1,
            Allocated = 2,
            Percent = 3,
            Files = 4,
            SizeChange = 5,
            UserFullName = 6,
            UserComment = 7,
        }
    }
}
