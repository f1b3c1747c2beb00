using System;
using System.Windows.Input;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// A command that runs a delegate, optionally guarded by a condition.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Fields

        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly bool _isAutomaticRequery;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a command that can always run.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        public DelegateCommand(Action execute)
            : this(execute, null, false)
        {
        }

        /// <summary>
        /// Initializes a command that can run while <paramref name="canExecute"/> returns <c>true</c>. The
        /// condition is evaluated again whenever WPF suggests a requery (after input and focus changes).
        /// </summary>
        /// <param name="execute">What the command does.</param>
        /// <param name="canExecute">Whether the command can run now.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(execute, canExecute, true)
        {
        }

        /// <summary>
        /// Initializes a command that can run while <paramref name="canExecute"/> returns <c>true</c>.
        /// </summary>
        /// <param name="execute">What the command does.</param>
        /// <param name="canExecute">Whether the command can run now.</param>
        /// <param name="isAutomaticRequery">
        /// <c>true</c> to evaluate the condition again whenever WPF suggests a requery; <c>false</c> to evaluate
        /// it only when a control binds the command.
        /// </param>
        public DelegateCommand(Action execute, Func<bool> canExecute, bool isAutomaticRequery)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _isAutomaticRequery = isAutomaticRequery;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Occurs when the result of <see cref="CanExecute"/> may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null && _isAutomaticRequery)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null && _isAutomaticRequery)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        /// <summary>
        /// Tells whether the command can run now.
        /// </summary>
        /// <param name="parameter">Not used.</param>
        /// <returns><c>true</c> if the command can run.</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Runs the command.
        /// </summary>
        /// <param name="parameter">Not used.</param>
        public void Execute(object parameter)
        {
            _execute();
        }

        #endregion
    }

    /// <summary>
    /// A command that runs a delegate with a typed parameter, optionally guarded by a condition on it.
    /// </summary>
    /// <typeparam name="T">Type of the command parameter.</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        #region Fields

        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a command that can always run.
        /// </summary>
        /// <param name="execute">What the command does with its parameter.</param>
        public DelegateCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a command that can run while <paramref name="canExecute"/> returns <c>true</c> for the
        /// parameter. The condition is evaluated again whenever WPF suggests a requery.
        /// </summary>
        /// <param name="execute">What the command does with its parameter.</param>
        /// <param name="canExecute">Whether the command can run now with the parameter.</param>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Occurs when the result of <see cref="CanExecute"/> may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        /// <summary>
        /// Tells whether the command can run now with the given parameter.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns><c>true</c> if the command can run.</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ToParameter(parameter));
        }

        /// <summary>
        /// Runs the command with the given parameter.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public void Execute(object parameter)
        {
            _execute(ToParameter(parameter));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Turns the parameter a control passes into a <typeparamref name="T"/>: no parameter gives the default
        /// value, and a XAML text parameter (such as "True", "3" or an enum name) is converted.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns>The typed parameter.</returns>
        private static T ToParameter(object parameter)
        {
            if (parameter is T typed)
            {
                return typed;
            }

            if (parameter == null)
            {
                return default(T);
            }

            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum && parameter is string name)
            {
                return (T)Enum.Parse(type, name);
            }

            return (T)Convert.ChangeType(parameter, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
