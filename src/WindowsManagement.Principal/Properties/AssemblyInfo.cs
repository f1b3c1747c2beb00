using System.Reflection;
using System.Runtime.InteropServices;

// The module "WindowsManagement.Principal": the shell names a module by its assembly name and knows it by this GUID.
[assembly: AssemblyTitle("WindowsManagement.Principal")]
[assembly: AssemblyProduct("Torritix Command | Update")]
[assembly: Guid("7d4f6a52-3c1e-4b8a-9e27-5f0c8b1d2a63")]
[assembly: AssemblyVersion("1.0.0.0")]
