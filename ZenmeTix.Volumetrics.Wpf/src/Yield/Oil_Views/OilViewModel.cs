/*
 * Holds the oil yield screen state for one zone: the zone itself, a rock volume model, a flag
 * stream, the chosen FVF method and the solution gas recovery type. Setting Zone, directly or
 * through Book, notifies Book too and drives a subscription that copies the zone's oil yield
 * recovery type into SelectedSolutionGasRecoveryType. Setting FVFMethod to a non-null value also
 * replaces SelectedFVFMethod with a one-item list holding a newly built copy of that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using ZenmeTix.Wpf;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.Oil_Views
{
    public class OilViewModel : ReactiveObject
    {
        private IZone _Zone;
        private IRockVolumeModel _RockVolumeModel;
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        private FVFGEFMethodSelectionViewModel _FVFMethod;
        private List<FVFGEFMethodSelectionViewModel> _SelectedFVFMethod;
        private SolutionGasRecoveryType _SelectedSolutionGasRecoveryType;
        public ReactiveList<FVFGEFMethodSelectionViewModel> FVFMethods { get; } = new ReactiveList<FVFGEFMethodSelectionViewModel>();

        public OilViewModel()
        {
            var portfolioConfig = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active?.Config;
            // WhenAnyValue emits the current value on subscription, so this runs once at
            // construction with a null Zone and then on every Zone change.
            this.WhenAnyValue<OilViewModel, IZone>(x => x.Zone).Subscribe(_ =>
            {
                if (this.Zone == null)
                {
                    return;
                }

                // Each new zone overwrites whatever recovery type was previously selected with the
                // zone's stored one.
                this.SelectedSolutionGasRecoveryType = this.Zone.Yield.OilYield.SolutionGasRecoveryType;
            });

        }

        public IZone Zone
        {
            get => this._Zone;
            set
            {
                this.RaiseAndSetIfChanged(ref _Zone, value);
                // Book's getter reads Zone, so bindings on Book only refresh if this extra
                // notification is raised.
                this.RaisePropertyChanged(nameof(Book));
            }
        }

        public IBook Book
        {
            get => this.Zone;
            set
            {
                // The cast is to the concrete Zone class, so an IBook that is not a Zone sets Zone
                // to null.
                this.Zone = value as Zone;
            }
        }

        public IRockVolumeModel RockVolumeModel
        {
            get => this._RockVolumeModel;
            set => this.RaiseAndSetIfChanged(ref _RockVolumeModel, value);
        }

        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get => this._DisableProbabalisticInputsUpdate;
            set => this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value);
        }

        public FVFGEFMethodSelectionViewModel FVFMethod
        {
            get => this._FVFMethod;
            set
            {
                // A null value leaves SelectedFVFMethod holding its previous list.
                if (value != null)
                {
                    // SelectedFVFMethod is raised before FVFMethod changes, so its subscribers see
                    // the old FVFMethod.
                    this.SelectedFVFMethod = new List<FVFGEFMethodSelectionViewModel>
                    {
                        new FVFGEFMethodSelectionViewModel(value.Key, value.DisplayName, value.ViewModel)
                    };
                }
                this.RaiseAndSetIfChanged(ref _FVFMethod, value);
            }
        }

        public List<FVFGEFMethodSelectionViewModel> SelectedFVFMethod
        {
            get => this._SelectedFVFMethod;
            set => this.RaiseAndSetIfChanged(ref _SelectedFVFMethod, value);
        }

        /// <summary>
        /// Builds a new list of every enum value on each read.
        /// </summary>
        public IList<SolutionGasRecoveryType> SolutionGasRecoveryTypes
            => Enum.GetValues(typeof(SolutionGasRecoveryType))
                .Cast<SolutionGasRecoveryType>()
                .ToList();

        public SolutionGasRecoveryType SelectedSolutionGasRecoveryType
        {
            get => this._SelectedSolutionGasRecoveryType;
            set => this.RaiseAndSetIfChanged(ref _SelectedSolutionGasRecoveryType, value);
        }
    }
}
