/*
 * A property-change notifier that also exposes its change events as an Rx observable and lets
 * callers raise a change by property name.
 */
using System;
using System.ComponentModel;
using System.Reactive;

namespace ZenmeTix.Volumetrics
{
    public interface IObservableObject : INotifyPropertyChanged
    {
        IObservable<EventPattern<PropertyChangedEventArgs>> EventObservable
        {
            get;
        }

        void RaisePropertyChanged(string propertyName);
    }
}
