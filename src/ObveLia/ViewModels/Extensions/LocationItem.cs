using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// One row of the update source (catalog) locations list in the settings.
    /// </summary>
    public class LocationItem
    {
        private static int _LastId;

        /// <summary>
        /// Creates a row with an identifier unique in the process (the argument of the row's commands).
        /// </summary>
        public LocationItem()
        {
            Id = Interlocked.Increment(ref _LastId);
        }

        /// <summary>
        /// The row's unique identifier.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// The position of the location in the list (1 = first searched).
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// The location (path or URL) as shown.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// True if the row is the Torritix download site.
        /// </summary>
        public bool Torritix { get; set; }

        /// <summary>
        /// Removes the row.
        /// </summary>
        public ICommand DeleteButtonCommand { get; set; }

        /// <summary>
        /// Moves the row one place down.
        /// </summary>
        public ICommand MoveDownButtonCommand { get; set; }

        /// <summary>
        /// Moves the row one place up.
        /// </summary>
        public ICommand MoveUpButtonCommand { get; set; }

        /// <summary>
        /// Visibility of the delete button.
        /// </summary>
        public Visibility DeleteButtonVisibility { get; set; }

        /// <summary>
        /// Visibility of the move-up button.
        /// </summary>
        public Visibility MoveUpButtonVisibility { get; set; }

        /// <summary>
        /// Visibility of the move-down button.
        /// </summary>
        public Visibility MoveDownButtonVisibility { get; set; }
    }
}
