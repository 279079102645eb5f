using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield
{
    public partial class CO2ReservoirParametersViewBase : ReactiveUserControl<CO2ReservoirParametersViewModel> {} 
}
