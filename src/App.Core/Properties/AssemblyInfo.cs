using System.Runtime.CompilerServices;

// The CLI creates the SupportAssistClientHandler, whose constructor is internal.
[assembly: InternalsVisibleTo("raltario-cli")]
