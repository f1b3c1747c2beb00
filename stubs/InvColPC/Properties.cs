// Stand-in for the vendor's inventory collector InvColPC.exe: its version, which the update service compares with
// the inventory component of the catalog (FileVersion plus ProductPrivatePart).
using System.Reflection;

[assembly: AssemblyTitle("InvColPC")]
[assembly: AssemblyProduct("Torritix Inventory Collector (stand-in)")]
[assembly: AssemblyCompany("Torritix Inc.")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
