/*
 * Holds a settable reference to a results view model and has an empty constructor.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results.Pwell.Probit
{
    public class PwellChartViewModel : ReactiveObject
    {
        public ResultsViewModel ResultsVM { get; set; }
        public PwellChartViewModel()
        {

        }
    }
}
