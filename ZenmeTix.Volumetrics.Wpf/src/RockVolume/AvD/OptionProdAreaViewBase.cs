/*
 * Base class that ties the productive-area view to its view model type.
 */
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class OptionProdAreaViewBase : ReactiveUserControl<OptionProdAreaViewModel>
    {
        public OptionProdAreaViewBase()
        {
        }
    }
}
