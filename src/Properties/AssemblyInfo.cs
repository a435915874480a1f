using System.Reflection;

[assembly: AssemblyTitle("File viewer")]
[assembly: AssemblyProduct("File viewer")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
