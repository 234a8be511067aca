/*
 * Declares COM interfaces for the Windows Script Host shell object so managed code can make
 * shortcut files. A caller obtains an IWshShell3 from the shell COM object, calls CreateShortcut
 * with the link's path, casts the returned object to IWshShortcut, assigns TargetPath, Arguments,
 * WorkingDirectory, Description and IconLocation, and then calls Save. Nothing reaches disk before
 * Save; the shortcut object holds the settings in between.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport and the Guid tie this interface to an existing COM interface rather than defining
    /// a new one; the runtime reaches members through the object's vtable, and each DispId gives
    /// the member's number for late-bound IDispatch calls.
    /// </summary>
    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), DefaultMember("FullName")]
    public interface IWshShortcut
    {
        #region Properties
        /// <summary>
        /// FullName has only a getter, and DefaultMember names it as the default property.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            // InternalCall with the Runtime code type means the runtime's COM interop supplies the
            // accessor bodies, which is why none are written.
            [DispId(0)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(1000)]
        string Arguments
        {
            [DispId(1000)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1000)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        [DispId(1001)]
        string Description
        {
            [DispId(1001)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1001)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        [DispId(1003)]
        string IconLocation
        {
            [DispId(1003)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1003)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        [DispId(1005)]
        string TargetPath
        {
            [DispId(1005)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1005)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        [DispId(1007)]
        string WorkingDirectory
        {
            [DispId(1007)]
            [return:MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1007)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Writes the shortcut with the current property values to the path given to
        /// CreateShortcut.
        /// </summary>
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Save();
        #endregion Methods
    }

    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IWshShell3 : IWshShell2
    {
        #region Methods
        /// <summary>
        /// Returns the shortcut as a plain IDispatch object; casting it to IWshShortcut makes the
        /// runtime query the COM object for that interface.
        /// </summary>
        [DispId(1002)]
        [return:MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
        #endregion Methods
    }

}
