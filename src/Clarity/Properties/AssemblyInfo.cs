using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("Clarity")]
[assembly: AssemblyDescription("Torritix WPF controls and MVVM base classes")]
[assembly: AssemblyVersion("1.0.0.0")]

// The default styles of the Clarity controls live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
