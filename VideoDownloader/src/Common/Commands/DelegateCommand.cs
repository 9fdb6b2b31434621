using System;
using System.Windows.Input;

namespace VideoDownloader.Common.Commands
{
    /// <summary>
    /// Command over a parameterless action. CanExecuteChanged follows the CommandManager, so
    /// CommandManager.InvalidateRequerySuggested re-queries it.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// A null predicate leaves the command always enabled.
        /// </summary>
        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Nothing here raises the event. Handlers are handed to the static
        /// CommandManager.RequerySuggested, so re-queries come only when the CommandManager
        /// suggests them.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Command whose action takes the command parameter as a T (null gives default(T)).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null parameter becomes default(T), for example 0 for int. Any other value must
            // already be a T, or the cast throws InvalidCastException.
            return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public void Execute(object parameter)
        {
            // This uses the same conversion as CanExecute, so both see the same argument.
            _execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
