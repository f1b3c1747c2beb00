namespace Torritix.Obviria.UpdateCore
{
    /// <summary>
    /// An update package of the classic (in-process) update path, as its installation callbacks report it. The view
    /// model only names the type in its callback delegates.
    /// </summary>
    public class TorritixUpdatePackage
    {
    }
}
