using ZenmeTix.Volumetrics.Models;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{


    /// <summary>
    /// CO2 mass to volume conversion factor viewbase
    /// </summary>
    public class CO2MassToVolumeConversionFactorViewBase : ReactiveUserControl<CCO2MassToVolumeConversionFactorViewModel> { }
}
