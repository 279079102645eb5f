/*
 * Lets the user pick how the chances of a prospect's zones depend on each other, using three radio
 * buttons. The view creates its own view model and keeps the radio buttons and
 * ViewModel.SelDependentChance in step. It shows the host for a dependence sub-view only for the
 * two variable options. The dependence card appears only when more than one zone is active, and it
 * is dimmed and disabled when any zone's products include CO2.
 */
using ZenmeTix.Extensions;
using static ZenmeTix.Volumetrics.Models.Options.ProductTypes;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
	/// <summary>
	/// Interaction logic for ZoneChanceDependenceView.xaml
	/// </summary>
	public partial class ZoneChanceDependenceView : ZoneChanceDependenceViewBase
	{
		public ZoneChanceDependenceView()
		{
			this.InitializeComponent();
            ViewModel = new ZoneChanceDependenceViewModel();

			this.WhenActivated(disposables =>
			{
				this.WhenAnyValue(v => v.ViewModel)
					.BindTo(this, v => v.DataContext)
					.DisposeWith(disposables);

                // Each radio button maps to one ChanceDependence value; the view-model stream
                // checks the matching button, and the lambda writes the user's choice back.
                var radioButtonHelper = new RadioButtonHelper<ChanceDependence>();
                radioButtonHelper.Register(RdFullyInDep, ChanceDependence.FullyIndependent);
                radioButtonHelper.Register(RdLarIndpend, ChanceDependence.VariableConditionalZone);
                radioButtonHelper.Register(RdLardpend, ChanceDependence.VariableConditionalProspect);

                radioButtonHelper.Bind(this.WhenAnyValue(x => x.ViewModel.SelDependentChance), x => ViewModel.SelDependentChance = x)
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SelDependentChance)
                    .Subscribe(_ =>
                    {
                        // Both variable options show the host and return early, so the reset loop
                        // below runs only for any other choice.
                        if (ViewModel.SelDependentChance == ChanceDependence.VariableConditionalProspect) { DependenceViewHost.Visibility = Visibility.Visible; return; }
                        if (ViewModel.SelDependentChance == ChanceDependence.VariableConditionalZone) { DependenceViewHost.Visibility = Visibility.Visible; return; }
                        if (DependenceViewHost != null) DependenceViewHost.Visibility = Visibility.Collapsed;

                        // For the fully independent choice, each zone's variable dependence is set
                        // to its own geologic chance.
                        foreach (var item in ViewModel.Prospect.Data.Zones) item.Chances.ZoneVariableChanceDependence = item.Chances.GeologicChance.Chance;
                    }).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Prospect, v => v.ChanceDependenceCard.Visibility, a =>
                {
                    // The card is collapsed when at most one zone is active; for example, one
                    // active zone out of three gives Collapsed, and two give Visible.
                    if (a.Data.Zones.Where(z => z.IsActive).Count() <= 1) return Visibility.Collapsed;
                    else return Visibility.Visible;
                }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.SelectedDependenceViewModel).WhereNotNull().Subscribe(_ => DependenceViewHost.ViewModel = ViewModel.SelectedDependenceViewModel).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Prospect.Data, v => v.ChanceDependenceCard.NotesHaver).DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel.Prospect).WhereNotNull().Subscribe(_ =>
                {
                    // If any zone's products include CO2, the card is disabled and drawn at half
                    // opacity.
                    if (ViewModel.Prospect.Data.Zones.Any(x => x.ProductIdentification.Products.HasCO2()))
                    {
                        ChanceDependenceCard.IsEnabled = false;
                        ChanceDependenceCard.Opacity = .5;
                    }
                }).DisposeWith(disposables);

            });
        }

    }

    public class ZoneChanceDependenceViewBase : ReactiveUserControl<ZoneChanceDependenceViewModel>
    {
    }
}
