using System.Reflection;
using System.Runtime.InteropServices;

#region Assembly Custom Setup

[assembly: AssemblyTitle("Custom Setup")]
[assembly: AssemblyDescription("Custom Setup")]
[assembly: AssemblyProduct("SpaceObServer")]
[assembly: AssemblyTrademark("")]

// Setting ComVisible to false makes the types in this assembly not visible to COM components.  If you need to access a type in this assembly from COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

#endregion
