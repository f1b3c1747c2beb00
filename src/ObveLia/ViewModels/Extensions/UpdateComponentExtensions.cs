using System.Collections.Generic;
using System.Linq;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Conversions between the update models (<see cref="ComponentInfo"/>) and their list rows
    /// (<see cref="UpdateComponentViewModel"/>).
    /// </summary>
    public static class UpdateComponentExtensions
    {
        /// <summary>
        /// Makes a list row for each update.
        /// </summary>
        /// <param name="components">The updates.</param>
        /// <returns>The rows, in the order of the updates.</returns>
        public static List<UpdateComponentViewModel> ToUpdateComponent(this List<ComponentInfo> components)
        {
            return (components ?? new List<ComponentInfo>()).Select(component => new UpdateComponentViewModel(component)).ToList();
        }

        /// <summary>
        /// Gets the updates of list rows.
        /// </summary>
        /// <param name="components">The rows.</param>
        /// <param name="selectedOnly">True to take only the rows the user selected.</param>
        /// <returns>The updates, in the order of the rows.</returns>
        public static List<ComponentInfo> ToComponentInfo(this List<UpdateComponentViewModel> components, bool selectedOnly)
        {
            return (components ?? new List<UpdateComponentViewModel>())
                .Where(component => !selectedOnly || component.IsSelected)
                .Select(component => component.Info)
                .ToList();
        }
    }
}
