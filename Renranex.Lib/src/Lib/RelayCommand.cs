/*
 * Implements ICommand over a stored F# predicate and action, so commands can be built from C#
 * delegates or F# functions; the public constructors wrap delegates into those functions, and the
 * interface members just invoke them.
 */
using System;
using System.Windows.Input;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Renranex.Startup;

namespace Renranex.Lib
{
    [Serializable]
    public class RelayCommand : ICommand
    {
        internal FSharpFunc<object, bool> canExecute;
        internal FSharpFunc<object, Unit> action;
        internal FSharpDelegateEvent<EventHandler> @event;

        /// <summary>
        /// A command that is always enabled and ignores its parameter.
        /// </summary>
        public RelayCommand(Action action)
            : this(new CommandHelpers.DefaultTruePredicate(), new CommandHelpers.ActionAdapter(action))
        {
        }

        /// <summary>
        /// Both delegates receive the command parameter unchanged; the adapters convert them into
        /// the F# functions stored below.
        /// </summary>
        public RelayCommand(Func<object, bool> canExecute, Action<object> execute)
            : this(new CommandHelpers.CanExecuteAdapter(canExecute), new CommandHelpers.GenericActionAdapter(execute))
        {
        }

        /// <summary>
        /// Each instance gets its own event, so handlers are never shared between commands.
        /// </summary>
        internal RelayCommand(FSharpFunc<object, bool> canExecute, FSharpFunc<object, Unit> action)
        {
            this.canExecute = canExecute;
            this.action = action;
            this.@event = new FSharpDelegateEvent<EventHandler>();
        }

        public void RaiseCanExecuteChanged()
        {
            ((ICommand)this).CanExecute(null);
            // Calls every handler subscribed through CanExecuteChanged, passing this command as
            // sender and empty event args, so bound controls query CanExecute again.
            @event.Trigger(new object[] { this, new EventArgs() });
        }

        #region ICommand
        event EventHandler ICommand.CanExecuteChanged
        {
            add { this.@event.Publish.AddHandler(value); }
            remove { this.@event.Publish.RemoveHandler(value); }
        }
        bool ICommand.CanExecute(object arg)
        {
            return canExecute.Invoke(arg);
        }
        void ICommand.Execute(object arg)
        {
            action.Invoke(arg);
        }
        #endregion
    }
}
