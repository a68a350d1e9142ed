// Stands in for Prism.Core, which the package registry here does not serve: only the members that the
// equation classes and the main window's bindings call.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base of a view model: raises PropertyChanged when a property gets a new value.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores value in storage and raises PropertyChanged for the calling property when the value changed.
        /// </summary>
        /// <returns>Whether the value changed.</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Commands
{
    /// <summary>
    /// A command that calls the given methods; a view's Button binds it as an ICommand.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action pExecuteMethod;
        private readonly Func<bool> pCanExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            pExecuteMethod = executeMethod;
            pCanExecuteMethod = canExecuteMethod;
        }

        public void Execute()
        {
            pExecuteMethod();
        }

        public bool CanExecute()
        {
            return pCanExecuteMethod();
        }

        // Nothing here changes whether the command can execute, so the event is never raised.
        event EventHandler? ICommand.CanExecuteChanged { add { } remove { } }

        void ICommand.Execute(object? parameter) => Execute();

        bool ICommand.CanExecute(object? parameter) => CanExecute();
    }
}
