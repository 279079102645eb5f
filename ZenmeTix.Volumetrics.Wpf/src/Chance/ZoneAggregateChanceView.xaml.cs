/*
 * Code-behind for a zone's aggregate chance view: on each activation it mirrors ViewModel into
 * DataContext and one-way binds the view model's AggChanceVM into the nested AggChanceView,
 * disposing both bindings when the view deactivates.
 */
using ZenmeTix.Extensions;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// Interaction logic for ZoneChanceView.xaml
    /// </summary>
    public partial class ZoneAggregateChanceView : ZoneAggregateChanceViewBase
    {
        public ZoneAggregateChanceView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);


                this.OneWayBind(this.ViewModel, vm => vm.AggChanceVM, v => v.AggChanceView.ViewModel)
                .DisposeWith(disposables);
            });
        }

    }
}
