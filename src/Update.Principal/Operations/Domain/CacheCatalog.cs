/*
 * Names two catalog kinds, numbered from 1, so zero matches neither.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum CacheCatalogType
    {
        Pdk = 1,
        Isv = 2
    }
}
