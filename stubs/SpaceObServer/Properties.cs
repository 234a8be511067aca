// Stand-in for the scanning server (SpaceObServer): its version.
using System.Reflection;

[assembly: AssemblyVersion("7.0.0.0")]
[assembly: AssemblyTitle("SpaceObServer stand-in")]
