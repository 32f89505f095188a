/*
 * Thin subclasses of Prism's DelegateCommand under the RelayCommand name, with and without a
 * parameter. Each constructor passes its execute delegate, and the optional can-execute delegate,
 * straight to the base.
 */
using System;
using Prism.Commands;

namespace PriviRel.Core.Mvvm
{
    public class RelayCommand : DelegateCommand
    {
        public RelayCommand(Action executeMethod) : base(executeMethod)
        {
        }

        public RelayCommand(Action executeMethod, Func<bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }
    }

    public class RelayCommand<T> : DelegateCommand<T>
    {
        public RelayCommand(Action<T> executeMethod) : base(executeMethod)
        {

        }

        public RelayCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : base(executeMethod, canExecuteMethod)
        {
        }
    }
}
