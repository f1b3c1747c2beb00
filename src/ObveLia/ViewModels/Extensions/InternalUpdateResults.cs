namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// The results of an internal update (the inventory collector's own update) that
    /// <see cref="InternalUpdateCompletedCallback"/> hands to the update view model. The view model only learns that
    /// the internal update completed; it reads nothing from the results.
    /// </summary>
    public class InternalUpdateResults
    {
    }
}
