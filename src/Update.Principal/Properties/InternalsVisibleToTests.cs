using System.Runtime.CompilerServices;

// The domain classes (CatalogDomain, InventoryDomain, Applicability) are internal; their tests join them as the
// service's operations do.
[assembly: InternalsVisibleTo("Update.Principal.Tests")]
