/*
 * Declares a holder class with a private connectable observable of UpdateInfo, and UpdateInfo, a
 * reactive object whose Message1 alone raises change notifications while its other message and
 * five numbers are plain properties.
 */
using ReactiveUI;
using System.Reactive.Subjects;

namespace ZenmeTix.Volumetrics.Wpf.Helpers
{
    public class IHasUpdateSubject
    {
        IConnectableObservable<UpdateInfo> ConnectableObservable { get; set; }


    }

    public class UpdateInfo : ReactiveObject
    {
        private string _Message1;
        public string Message1 { get { return _Message1; } set { this.RaiseAndSetIfChanged(ref _Message1, value); } }
        public string Message2 { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public double Value3 { get; set; }
        public double Value4 { get; set; }
        public double Value5 { get; set; }
    }
}
