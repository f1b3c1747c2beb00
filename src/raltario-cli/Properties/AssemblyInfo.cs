using System.Reflection;

[assembly: AssemblyTitle("raltario-cli")]
[assembly: AssemblyProduct("Torritix Command | Update")]
[assembly: AssemblyVersion("1.0.0.0")]
