using R = ZenmeTix.Volumetrics.Wpf.Properties.Resources;

namespace ZenmeTix.Volumetrics.Wpf.Views.Yield.CO2_Views
{
}
