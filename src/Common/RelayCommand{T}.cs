using System;
using System.Windows.Input;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    /// <summary>
    /// An ICommand that casts the binding parameter to T. The predicate never sees the parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>An event invoked when the value of CanExecute(Object) property has changed.</summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>Executes an action without a parameter.</summary>
        public RelayCommand(Action<T> execute)
          : this(execute, null)
        {
        }

        /// <summary>Executes an action without a parameter if the predicate returns true.</summary>
        public RelayCommand(Action<T> execute, Func<bool> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>Can Execute event for Commanding. See <see href="https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.icommand.canexecute"/>.</summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>Execute event for Commanding. See <see href="https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.icommand.execute"/>.</summary>
        public void Execute(object parameter)
        {
            // A parameter of another type throws InvalidCastException, and a null parameter throws
            // when T is a non-nullable value type.
            _execute((T)parameter);
        }

        /// <summary>Helper method needed to raise CanExecuteChanged.</summary>
        public void RaiseCanExecuteChanged()
        {
            // WPF re-queries CanExecute when this is raised, so owners must call it whenever their
            // predicate's inputs change.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
