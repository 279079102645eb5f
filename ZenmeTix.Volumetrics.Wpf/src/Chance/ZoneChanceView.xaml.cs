/*
 * Supplies the generic ReactiveUI base for the zone aggregate chance view and the view model
 * behind it, which wraps one zone. Setting Zone, directly or through Book, also raises Book's
 * change and builds a new AggregateChanceViewModel over that zone's geologic chance.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using System;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    public class ZoneAggregateChanceViewBase : ReactiveUserControl<ZoneChanceViewModel>
    {

    }

    public class ZoneChanceViewModel : ReactiveObject, ZenmeTix.Wpf.Controls.IBookDataViewModel
    {
        private IZone _Zone;
        public IZone Zone
        {
            get { return _Zone; }
            set
            {
                this.RaiseAndSetIfChanged(ref _Zone, value);
                this.RaisePropertyChanged(nameof(Book));
            }
        }

        public IBook Book
        {
            get
            {
                return Zone;
            }
            set
            {
                // A Book that is not a Zone becomes null, which clears Zone but leaves the
                // previous AggChanceVM in place because the constructor's subscription skips
                // nulls.
                this.Zone = value as Zone;
            }
        }

        private AggregateChanceViewModel _AggChanceVM;
        public AggregateChanceViewModel AggChanceVM
        {
            get
            {
                return _AggChanceVM;
            }
            set { this.RaiseAndSetIfChanged(ref _AggChanceVM, value); }
        }

        private AggregateChance<AggregateChance<SimpleChance>> _ChanceModel;
        public AggregateChance<AggregateChance<SimpleChance>> ChanceModel
        {
            get { return _ChanceModel; }
            set { this.RaiseAndSetIfChanged(ref _ChanceModel, value); }
        }

        public ZoneChanceViewModel()
        {
            // A fresh aggregate view model is created for every non-null zone, and the zone is
            // handed to it only after construction.
            this.WhenAnyValue(x => x.Zone).WhereNotNull().Subscribe(_ =>
            {
                AggChanceVM = new AggregateChanceViewModel(Zone.Chances.GeologicChance);
                AggChanceVM.Zone = this.Zone;
            });
        }


    }
}
