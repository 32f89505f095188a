// Stand-in for Prism's commands (Prism.Commands).
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
        {
        }

        /// <summary>
        /// No null check is made here, unlike Prism, which throws ArgumentNullException for a null
        /// delegate.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        // Nothing here raises it: the answer of CanExecute is read when the command is bound.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute()
        {
            executeMethod();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return canExecuteMethod();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        // Nothing here raises it: the answer of CanExecute is read when the command is bound.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public void Execute(T parameter)
        {
            executeMethod(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            // A parameter that is not a T reaches canExecuteMethod as default(T), whereas Prism's
            // cast would throw.
            return canExecuteMethod(parameter is T p ? p : default);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
