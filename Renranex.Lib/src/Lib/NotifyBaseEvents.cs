using System.ComponentModel;
using Microsoft.FSharp.Control;

namespace Renranex.Lib
{
    /// <summary>
    /// The event half of NotifyBase: PropertyChanged is published through the F# delegate event
    /// that RaiseAndSet triggers.
    /// </summary>
    public partial class NotifyBase
    {
        public NotifyBase()
        {
            propertyChangedEvent = new FSharpDelegateEvent<PropertyChangedEventHandler>();
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChangedEvent.Publish.AddHandler(value); }
            remove { propertyChangedEvent.Publish.RemoveHandler(value); }
        }

        public void OnPropertyChanged(string propertyName)
        {
            propertyChangedEvent.Trigger(new object[] { this, new PropertyChangedEventArgs(propertyName) });
        }
    }
}
