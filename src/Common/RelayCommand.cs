using System;
using System.Windows.Input;

namespace Ixdalin.Ace.ManagedDialogs.Common
{
    /// <summary>
    /// An ICommand that runs a parameterless action and ignores the parameter passed by the
    /// binding.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>An event invoked when the value of CanExecute(Object) property has changed.</summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>Executes an action without a parameter.</summary>
        public RelayCommand(Action execute)
          : this(execute, null)
        {
        }

        /// <summary>Executes an action without a parameter if the predicate returns true.</summary>
        public RelayCommand(Action execute, Func<bool> canExecute)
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
            // Without a predicate the command is always executable.
            return _canExecute == null || _canExecute.Invoke();
        }

        /// <summary>Execute event for Commanding. See <see href="https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.icommand.execute"/>.</summary>
        public void Execute(object parameter)
        {
            _execute.Invoke();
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
