using System;
using System.Windows.Input;

namespace GARLEZO.Basic.ViewModels
{
    /// <summary>
    /// Base of the commands bound from XAML.
    /// </summary>
    public abstract class CommandBasic : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }
}
