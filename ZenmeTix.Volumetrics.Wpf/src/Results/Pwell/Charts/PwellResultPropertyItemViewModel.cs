/*
 * Holds the state of one chooser row: its name, header and default flags, and up to four
 * ResultPropertyItem slots (updip/downdip crossed with geologic/commercial). It also holds the
 * list of items the view has checked. The size of that list is mirrored into SelectedCount through
 * CountChanged, so bindings can follow the number of selections without watching the list.
 */
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;

using System;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Charts
{
    public class PwellResultPropertyItemViewModel : ReactiveObject
    {
        /// <summary>
        /// Starts empty and is filled only by the view's checkbox subscriptions. The constructor's
        /// CountChanged subscription is attached to this first instance, so a list assigned later
        /// does not update SelectedCount.
        /// </summary>
        public ReactiveList<ResultPropertyItem> SelectedResultPropertyItems { get; set; } = new ReactiveList<ResultPropertyItem>()
        {
            ChangeTrackingEnabled = true
        };

        /// <summary>
        /// Any of the four slots may be left null. IsHeader and IsDefault are not set here, so both
        /// start false.
        /// </summary>
        public PwellResultPropertyItemViewModel(string name, ResultPropertyItem up = null, ResultPropertyItem down = null, 
            ResultPropertyItem upComm = null,
            ResultPropertyItem downComm = null)
        {
            Name = name;
            UpdipGeologic = up;
            DowndipGeologic = down;
            UpdipCommercial = upComm;
            DowndipCommercial = downComm;

            // The subscription runs after each Add or Remove that changes the count. For example,
            // checking two boxes and then unchecking one leaves SelectedCount at 1.
            SelectedResultPropertyItems.CountChanged.Subscribe(_ =>
            {
                SelectedCount = SelectedResultPropertyItems.Count;
            });
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set { this.RaiseAndSetIfChanged(ref _Name, value); }
        }

        private bool _IsHeader;
        public bool IsHeader
        {
            get => _IsHeader;
            set { this.RaiseAndSetIfChanged(ref _IsHeader, value); }
        }
        private bool _IsDefault;
        public bool IsDefault
        {
            get => _IsDefault;
            set { this.RaiseAndSetIfChanged(ref _IsDefault, value); }
        }

        /// <summary>
        /// Stored as a double even though it only ever receives the integer Count of the list.
        /// </summary>
        private double _SelectedCount;
        public double SelectedCount
        {
            get => _SelectedCount;
            set { this.RaiseAndSetIfChanged(ref _SelectedCount, value); }
        }

        private ResultPropertyItem _UpdipGeologic;
        public ResultPropertyItem UpdipGeologic
        {
            get => _UpdipGeologic;
            set { this.RaiseAndSetIfChanged(ref _UpdipGeologic, value); }
        }
        private ResultPropertyItem _DowndipGeologic;
        public ResultPropertyItem DowndipGeologic
        {
            get => _DowndipGeologic;
            set { this.RaiseAndSetIfChanged(ref _DowndipGeologic, value); }
        }
        private ResultPropertyItem _UpdipCommercial;
        public ResultPropertyItem UpdipCommercial
        {
            get => _UpdipCommercial;
            set { this.RaiseAndSetIfChanged(ref _UpdipCommercial, value); }
        }
        private ResultPropertyItem _DowndipCommercial;
        public ResultPropertyItem DowndipCommercial
        {
            get => _DowndipCommercial;
            set { this.RaiseAndSetIfChanged(ref _DowndipCommercial, value); }
        }

    }
}
