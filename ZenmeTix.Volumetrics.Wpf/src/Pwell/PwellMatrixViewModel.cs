/*
 * Builds one column view model for each active well of the prospect the app marks as active. The
 * whole set is rebuilt whenever a new non-null active prospect arrives: the Prospect property
 * changes, and its WhenAnyValue subscription calls CreateColumns, which then sets IsInitialized.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Units;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Volumetrics;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.Pwell
{
    public class PwellMatrixViewModel : ReactiveObject
    {
        public List<WellPwellColumnViewModel> Columns { get; set; } = new List<WellPwellColumnViewModel>();
        public List<ZoneWithAreaViewModel> ZonesWithAreas = new List<ZoneWithAreaViewModel>();
        /// <summary>
        /// Holds the latest non-null prospect from the app's active-prospect stream. Until one
        /// arrives, Prospect returns null and no columns exist.
        /// </summary>
        readonly ObservableAsPropertyHelper<IProspect> _Prospect;
        bool _IsInitialized;

        public PwellMatrixViewModel()
        {
            var app = ZenmeTixApp.GetCurrent<Volumetrics.App>();
            _Prospect = app.Prospects
                            .ActiveChanged
                            .WhereNotNull()
                            .ToProperty(this, x => x.Prospect);

            this.WhenAnyValue(x => x.Prospect)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    CreateColumns();
                });
        }

        void CreateColumns()
        {
            var wells = Prospect.Data.Wells;
            // Clearing first keeps columns from an earlier prospect out of the new set. Being a
            // plain List, it raises no change notice for this.
            Columns.Clear();
            foreach (var well in wells.Where(x => x.IsActive))
            {
                Columns.Add(new WellPwellColumnViewModel(well, Prospect));
            }
            // Once true it stays true, so later rebuilds for another prospect raise no change for
            // this property.
            IsInitialized = true;
        }

        public IProspect Prospect => _Prospect.Value;

        public bool IsInitialized
        {
            get => _IsInitialized;
            set => this.RaiseAndSetIfChanged(ref _IsInitialized, value);

        }
    }
}
