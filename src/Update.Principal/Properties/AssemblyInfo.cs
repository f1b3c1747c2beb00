using System.Reflection;
using System.Runtime.InteropServices;

// The module "Update.Principal": the shell names a module by its assembly name and knows it by this GUID.
[assembly: AssemblyTitle("Update.Principal")]
[assembly: AssemblyProduct("Torritix Command | Update")]
[assembly: Guid("c2a7e0f4-6b1d-4e8a-8f3c-2d9b5a7e1c40")]
[assembly: AssemblyVersion("1.0.0.0")]
