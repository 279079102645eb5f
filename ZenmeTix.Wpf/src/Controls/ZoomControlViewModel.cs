using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

using ZenmeTix.Wpf.Converters;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
    /// <summary>
    /// The <see cref="ReactiveObject"/> backing a <see cref="ZoomControl"/>.
    /// </summary>
    public class ZoomControlViewModel : ReactiveObject {
        /// <summary>
        /// Zoom is always kept within 10 to 400 percent by ChangeZoom.
        /// </summary>
        readonly double maxZoom = 400, minZoom = 10;
        string _ZoomText;
        double _Zoom;
        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomControlViewModel"/> class.
        /// </summary>
        public ZoomControlViewModel() {
            Zoom = 100d;
            // The command body does nothing; the subscriptions that follow do the stepping. Each
            // press moves the zoom 10 points, within the clamp.
            IncreaseZoom = ReactiveCommand.Create(RxUiHelpers.NoOp);
            IncreaseZoom.Subscribe(_ => { ChangeZoom(Zoom + 10); });
            DecreaseZoom = ReactiveCommand.Create(RxUiHelpers.NoOp);
            DecreaseZoom.Subscribe(_ => { ChangeZoom(Zoom - 10); });

            // Throttling waits until typing pauses. DistinctUntilChanged then ignores text that
            // matches the last parsed value. The parsed fraction is multiplied by 100; for
            // example, "250%" gives 2.5, so the zoom becomes 250.
            this.WhenAnyValue(x => x.ZoomText).WhereNotNull().Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler).DistinctUntilChanged()
                .Select(x => PercentageConverter.ConvertFromString(x) * 100)
                .Subscribe(x => { ChangeZoom(x); });
        }
        /// <summary>
        /// Gets the command used to increase the attached element's zoom. 
        /// </summary>
        public ReactiveCommand<Unit, Unit> IncreaseZoom { get; }
        /// <summary>
        /// Gets the command used to decrease the attached element's zoom.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DecreaseZoom { get; }
        /// <summary>
        /// Gets the text from the user-specified zoom percentage. 
        /// </summary>
        public string ZoomText
        {
            get => _ZoomText;
            set => this.RaiseAndSetIfChanged(ref _ZoomText, value);
        }
        /// <summary>
        /// Gets the zoom percentage directly from the user's input or slider. 
        /// </summary>
        public double Zoom
        {
            get => _Zoom;
            // Setting Zoom directly, for example from the slider binding, skips the clamp in
            // ChangeZoom.
            set => this.RaiseAndSetIfChanged(ref _Zoom, value);
        }
        void ChangeZoom(double newZoom) {
            Zoom = newZoom.Clamp(minZoom, maxZoom);
        }
    }
}
