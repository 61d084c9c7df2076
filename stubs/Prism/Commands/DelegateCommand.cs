// Stand-in for Prism 6's Prism.Commands.DelegateCommand and DelegateCommand<T>: ICommands made of an
// execute and a can-execute delegate. ICommand lives in System.dll, so these run under Mono.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        /// <summary>Tells the bound controls to ask CanExecute again (on the thread the command was made on).</summary>
        public void RaiseCanExecuteChanged()
        {
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected abstract bool CanExecuteParameter(object parameter);
        protected abstract void ExecuteParameter(object parameter);

        bool ICommand.CanExecute(object parameter) => CanExecuteParameter(parameter);
        void ICommand.Execute(object parameter) => ExecuteParameter(parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute) : this(execute, () => true) { }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();

        protected override bool CanExecuteParameter(object parameter) => CanExecute();
        protected override void ExecuteParameter(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, _ => true) { }

        /// <summary>
        /// Prism's DelegateCommand&lt;T&gt; constructor throws InvalidCastException when T is a
        /// value type that is not Nullable. This stub makes no such check, so a null parameter for
        /// such a T fails only in the cast when called through ICommand.
        /// </summary>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);

        protected override bool CanExecuteParameter(object parameter) => CanExecute((T)parameter);
        protected override void ExecuteParameter(object parameter) => Execute((T)parameter);
    }
}
