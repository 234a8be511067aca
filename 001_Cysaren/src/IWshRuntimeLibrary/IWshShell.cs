/*
 * Declares COM interop interfaces for the Windows Script Host shell so .NET code can bind to it;
 * IWshShell and IWshShell2 declare no members of their own, and WshShell carries the GUID of the
 * shell object.
 */
namespace IWshRuntimeLibrary
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// InterfaceIsDual lets callers reach the interface both through its vtable and through
    /// IDispatch.
    /// </summary>
    [ComImport, Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IWshShell
    {
    }

    [ComImport, Guid("24BE5A30-EDFE-11D2-B933-00104B365C9F"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IWshShell2 : IWshShell
    {
    }

    /// <summary>The Windows Script Host shell object (CLSID 72C24DD5-D70A-438B-8A42-98424B88AFB8).</summary>
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    public interface WshShell : IWshShell3
    {
    }
}
