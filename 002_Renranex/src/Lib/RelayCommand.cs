using System;
using System.Windows.Input;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [Serializable]
    public class RelayCommand : ICommand
    {
        internal FSharpFunc<object, bool> canExecute;
        internal FSharpFunc<object, Unit> action;
        /// <summary>
        /// These fields are only assigned from outside this class, and each must be set before the
        /// command is used.
        /// </summary>
        internal FSharpDelegateEvent<EventHandler> @event;

        public void RaiseCanExecuteChanged()
        {
            ((ICommand)this).CanExecute(null);
            // Handlers receive this command as sender, with empty event arguments.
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
            // The command parameter is passed through unchanged, including null.
            return canExecute.Invoke(arg);
        }
        void ICommand.Execute(object arg)
        {
            action.Invoke(arg);
        }
        #endregion
    }
}
