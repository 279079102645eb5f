/*
 * Base type that raises PropertyChanged for its subclasses and also exposes that same event as a
 * Reactive Extensions stream, so callers can either attach handlers directly or subscribe through
 * EventObservable.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics
{

    /// <summary>
    /// A base class for all objects that support INotifyPropertyChanged and need to be serialized.
    /// </summary>
    public class ObservableObject : IObservableObject, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;


        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {

            // With no handlers attached the null-conditional call does nothing, and the property
            // name defaults to the calling member's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }


        [JsonIgnore]
        public IObservable<System.Reactive.EventPattern<PropertyChangedEventArgs>> EventObservable { get; private set; }


        public ObservableObject()
        {

            EventObservable = global::System.Reactive.Linq.Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
            
                handler => new PropertyChangedEventHandler(handler),

                h => PropertyChanged += h,

                h => PropertyChanged -= h

            );

        }

    }

}
