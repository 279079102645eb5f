/*
 * Declares a non-generic ReactiveUserControl base typed to CustomAggregateItemViewModel; its
 * constructor does nothing.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using ZenmeTix.Extensions;
using Serilog;
namespace ZenmeTix.Volumetrics.Wpf.Views.Setup
{
    public class CustomAggregateItemViewBase : ReactiveUserControl<CustomAggregateItemViewModel>
    {
        public CustomAggregateItemViewBase()
        {
            
        }
    }
}
