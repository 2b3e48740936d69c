using System;
using System.Windows.Input;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Command whose parameter carries its target: it can run only when the parameter is a T.
    /// </summary>
    public class CommandBase<T> : ICommand
    {
        private readonly Action<object> _execute;

        public CommandBase(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => parameter is T;

        public void Execute(object parameter) => _execute(parameter);
    }
}
