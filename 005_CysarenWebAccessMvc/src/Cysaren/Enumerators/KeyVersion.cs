 using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;


namespace Cysaren.Enumerators
{
    #region enum SizeUnit

    /// <summary>
    ///  Defines the units used for size or time formatting.
    /// </summary>
    [Guid("BC2DCD4E-893E-4FC8-843B-DEDC284EBF67"), ComVisible(true)]
    public enum SizeUnit
    {
        /// <summary>Byte (value 0)</summary>
        Byte = 0,

        /// <summary>Kilo (value 1)</summary>
        Kilo = 1,

        /// <summary>Mega (value 2)</summary>
        Mega = 2,

        /// <summary>Giga (value 3)</summary>
        Giga = 3,

        /// <summary>Tera (value 4)</summary>
        Tera = 4,

        /// <summary>Auto (value 5)</summary>
        Auto = 5,

        /// <summary>Default (value 6)</summary>
        Default = 6
    }

    #endregion

    #region enum IncludeUnit

    /// <summary>
    ///  Defines if a unit is included in the formatted size or time string.
    /// </summary>
    [Guid("35F2AEA2-26D7-41BA-8392-918FD693C07F"), ComVisible(true)]
    public enum IncludeUnit
    {
        /// <summary>Unit is stripped. (value 0)</summary>
        NoUnit = 0,

        /// <summary>Unit is included only if size is not zero. (value 1)</summary>
        SizeValues = 1,

        /// <summary>Unit is always included. (value 2)</summary>
        Always = 2
    }

    #endregion

    #region enum ComprState

    /// <summary>
    ///  Stores information about the compression state of the measured items.
    /// </summary>
    [Guid("1C62ACCD-74CF-453B-B5BB-A573411939A9"), ComVisible(true), Flags]
    public enum CompressionState
    {
        /// <summary>Some measured items are not compressed. (value 1)</summary>
        ComprNo = 1,

        /// <summary>Some measured items are compressed. (value 2)</summary>
        ComprYes = 2,

        /// <summary>One or more measured folders contains an ADS/Stream or a filenames longer than MAX_PATH (value 4)
        /// (Not necessarily within the defined search scope; scanning for Ads/Streams is only done
        ///  if the ststNonMinimalAttribs flag is set in the search settings.</summary>
        AdsIncluded = 4
    }

    #endregion

    #region interface IFormattable

    /// <summary>
    ///  Provides plain and formatted values for a view type.
    /// </summary>
    [Guid("28A34D5C-C06F-4545-AEF8-4645BE570B9A"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFormattable
    {
        /// <summary>
        /// With PreserveSig the return value passes straight through COM and is not turned into an
        /// HRESULT.
        /// </summary>
        [PreserveSig]
        long GetPlainValue(MetaData pViewType);

        [PreserveSig]
        string GetFormattedString(MetaData pViewType);
    }

    #endregion

    #region interface IBasicSizeData

    /// <summary>
    ///  Holds size, allocated space and file count.
    /// </summary>
    [Guid("C3A92F15-667C-4368-9404-5AA361FC8AD9"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBasicSizeData : IFormattable
    {
        /// <summary>
        /// With PreserveSig, errors are not mapped to COM exceptions, so callers cannot rely on
        /// HRESULT-based error handling here.
        /// </summary>
        [PreserveSig]
        [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
        void SetSize(long pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        long GetSize();

        [PreserveSig]
        [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
        void SetAllocated(long pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        long GetAllocated();

        /// <summary>
        /// File count is an int here, but a long in ISizeData; values over int.MaxValue will not
        /// fit.
        /// </summary>
        [PreserveSig]
        void SetFiles(int pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        int GetFiles();

        [PreserveSig]
        void Add(IBasicSizeData pValue);

        [PreserveSig]
        void Sub(IBasicSizeData pValue);

        /// <summary>
        /// A default parameter value only applies to callers that honor optional arguments.
        /// </summary>
        [PreserveSig]
        void Reset(int pResetValue = 0);
    }

    #endregion

    #region interface ISizeData

    /// <summary>
    ///  Holds size, allocated space, file and folder counts and the compression state.
    /// </summary>
    [Guid("1259DD05-49EA-42FF-AF80-8866D856A830"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISizeData
    {
        /// <summary>
        /// ISizeData does not derive from IFormattable, though it declares the same value methods
        /// again.
        /// </summary>
        [PreserveSig]
        double GetFormattedValue(MetaData pViewType, SizeFormat pSizeFormat);

        [PreserveSig]
        long GetPlainValue(MetaData pViewType);

        /// <summary>
        /// Without PreserveSig, a failing HRESULT from a COM implementation becomes a .NET
        /// exception.
        /// </summary>
        string GetFormattedString(MetaData pViewType);

        [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
        void SetSize(long pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        long GetSize();

        [SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients")]
        void SetAllocated(long pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        long GetAllocated();

        /// <summary>
        /// File count is a long here, unlike the int in IBasicSizeData.
        /// </summary>
        void SetFiles(long pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        long GetFiles();

        /// <summary>
        /// Hidden from COM, so COM clients cannot call Reset on this interface.
        /// </summary>
        [ComVisible(false)]
        void Reset(long pResetValue = 0L);

        void SetFolders(int pValue);

        [PreserveSig]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        int GetFolders();

        /// <summary>
        /// CompressionState is a flags enum, so one value can hold several states, e.g. 1 | 2 = 3
        /// for a mix of compressed and uncompressed items.
        /// </summary>
        void SetCompression(CompressionState pValue);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        CompressionState GetCompression();

        void Add(ISizeData pSizeData);

        void Sub(ISizeData pSizeData);
    }

    #endregion
}
