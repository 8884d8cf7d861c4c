/*
 * Sets a backing field and announces the change only when the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Renranex.Lib
{
    [Serializable]
    public partial class NotifyBase : INotifyPropertyChanged
    {
        internal FSharpDelegateEvent<PropertyChangedEventHandler> propertyChangedEvent;

        public void RaiseAndSet<T>(ref T oldValue, T newValue, [CallerMemberName] string propertyName = null)
        {
            // Uses F# structural equality, so an equal but distinct value is neither stored nor
            // announced; storing first lets handlers read the new value.
            if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(oldValue, newValue))
            {
                oldValue = newValue;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
