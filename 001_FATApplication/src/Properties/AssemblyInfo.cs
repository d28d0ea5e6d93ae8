using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FAT.Application.Attributes;

[assembly: AssemblyTitle("Forensic Analysis Tool")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyProduct("Forensic Analysis Tool")]
[assembly: AssemblyCopyright("")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

// The licence version App.cs compares with the accepted one stored in the registry.
[assembly: EULAVersion("1.0")]

[assembly: InternalsVisibleTo("Security.Tests")]
