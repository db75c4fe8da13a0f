// Stand-in for Prism's Prism.Commands.DelegateCommand: an ICommand over an Action.
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action executeMethod) => _execute = executeMethod;

        /// <summary>
        /// Handlers are dropped, so it never fires, unlike Prism's, which RaiseCanExecuteChanged
        /// raises.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute() => _execute();

        public void Execute(object parameter) => _execute();
    }
}
