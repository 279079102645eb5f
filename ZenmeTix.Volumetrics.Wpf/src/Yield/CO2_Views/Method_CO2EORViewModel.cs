/*
 * Holds the state behind the CO2 EOR method view: the zone, a volumetric and displacement
 * efficiency view model built from that zone at construction, and an optional signal for the
 * probabilistic input binding. Its shape matches the brine-filled trap view model, with the
 * storage efficiency model replaced by this one.
 */
#region Imports

using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Themes;
using OxyPlot;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Windows.Controls;
#endregion

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
    public class Method_CO2EORViewModel : ICO2InjectionViewModel
    {
        #region Construction
        public Method_CO2EORViewModel(IZone zone)
        {
            Zone = zone;
            // Created once from the constructor's zone; a later Zone assignment leaves this
            // instance tied to the original zone.
            VolumetricAndDisplacementEfficiencyVM = new VolumetricAndDisplacementEfficiencyViewModel(zone);
        }
        #endregion
        #region Model
        private IZone _Zone;
        public IZone Zone
        {
            get { return _Zone; }
            set { this.RaiseAndSetIfChanged(ref _Zone, value); }
        }
        #endregion

        #region OtherModels
        /// <summary>
        /// Backing field for VolumetricAndDisplacementEfficiencyVM; every change goes through
        /// RaiseAndSetIfChanged, so bound views are notified.
        /// </summary>
        private VolumetricAndDisplacementEfficiencyViewModel _VolumetricAndDisplacementEfficiencyVMVM;
        public VolumetricAndDisplacementEfficiencyViewModel VolumetricAndDisplacementEfficiencyVM
        {
            get { return _VolumetricAndDisplacementEfficiencyVMVM; }
            set { this.RaiseAndSetIfChanged(ref _VolumetricAndDisplacementEfficiencyVMVM, value); }
        }
        #endregion

        #region Shared
        /// <summary>
        /// Not assigned in the constructor, so it stays null until a caller sets it.
        /// </summary>
        private IObservable<bool> _DisableProbabalisticInputsUpdate;
        public IObservable<bool> DisableProbabalisticInputsUpdate
        {
            get { return _DisableProbabalisticInputsUpdate; }
            set { this.RaiseAndSetIfChanged(ref _DisableProbabalisticInputsUpdate, value); }
        }
        #endregion
    }
}
