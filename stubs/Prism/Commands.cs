// Stand-in for Prism 7.2 (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>Shared part: CanExecuteChanged is raised on the synchronization context the command was created on.</summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
        void ICommand.Execute(object parameter) => ExecuteCore(parameter);

        protected abstract bool CanExecuteCore(object parameter);
        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;

        public DelegateCommand(Action executeMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public void Execute() => _execute();
        public bool CanExecute() => true;

        protected override bool CanExecuteCore(object parameter) => CanExecute();
        protected override void ExecuteCore(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;

        /// <summary>
        /// This accepts any T and turns a null parameter into default(T), while Prism's
        /// DelegateCommand&lt;T&gt; constructor throws InvalidCastException when T is a value type
        /// that is not Nullable.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => true;

        protected override bool CanExecuteCore(object parameter) => CanExecute(Convert(parameter));
        protected override void ExecuteCore(object parameter) => Execute(Convert(parameter));

        private static T Convert(object parameter) => parameter == null ? default : (T)parameter;
    }

    /// <summary>Runs every registered command that can execute.</summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _commands = new List<ICommand>();
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        private IList<ICommand> RegisteredCommands
        {
            get { lock (_commands) return _commands.ToList(); }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (command == this) throw new ArgumentException("A CompositeCommand cannot be registered with itself.");
            lock (_commands)
            {
                if (_commands.Contains(command))
                    throw new InvalidOperationException("The command is already registered with this CompositeCommand.");
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            RaiseCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in RegisteredCommands)
                if (command.CanExecute(parameter)) command.Execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) => RaiseCanExecuteChanged();
    }
}
