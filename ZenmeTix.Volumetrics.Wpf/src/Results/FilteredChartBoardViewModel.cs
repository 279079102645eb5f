using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Volumetrics.Models;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results
{
    /// <summary>
    /// ViewModel for the <see cref="FilteredChartBoard"/>.
    /// This VM is used to filter the data that is displayed in the chart board.
    /// </summary>
    public partial class FilteredChartBoardViewModel : ReactiveObject
    {

        public FilteredChartBoardViewModel(ResultsViewModel rvm)
        {

            ResultsVM = rvm;
            // Must follow the ResultsVM assignment, since it reads Prospect and
            // UnfilteredTrialDataStorage from it. A null rvm throws here. The filter is built
            // once; later setting ResultsVM does not rebuild it.
            TrialFilterVm = new TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult>(ResultsVM.Prospect, ResultsVM.UnfilteredTrialDataStorage);

            // Runs last, so both ResultsVM and TrialFilterVm are already set when it executes.
            SetupProperties();
        }


        /// <summary>
        /// Filter ViewModel that works on the unfiltered trial data
        /// of the results view model for the current prospect.
        /// </summary>
        public TrialDataFilterViewModel<IProspect, IProspectData, IProspectResult, IProspectConfig, IZone, IZoneResult> TrialFilterVm { get; }

        /// <summary>
        /// Results a reference to the main results window.
        /// </summary>
        /// <value>The results vm.</value>
        public ResultsViewModel ResultsVM { get; set; }
    }
}
