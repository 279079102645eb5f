/*
 * Shows one aggregate chance component and lets the user edit its sub-components. The view binds
 * the name, description, computed chance, sub-component list and two commands to
 * ChanceComponentViewModel, and opens a help window when ShowHelp runs. The view model wraps each
 * SimpleChance in AggregateChance.Components with a ChanceSubComponentViewModel and writes edits
 * straight into the models. It recomputes Chance from the aggregate model whenever the wrapped
 * list reports an item change or a removal.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
	/// <summary>
	/// Interaction logic for ChanceComponentView.xaml
	/// </summary>
	public partial class ChanceComponentView : ChanceComponentViewBase
	{
		public ChanceComponentView()
		{
			InitializeComponent();            

            this.WhenActivated(d =>
            {                
                // DataContext follows ViewModel so that plain XAML bindings see the same object as
                // the ReactiveUI bindings below.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
                d(this.Bind(ViewModel, vm => vm.Name       , v => v.Name.Text       ));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
                // Chance is read-only and computed, so the binding is one way; "P0" shows it as a
                // whole percent, for example 0.354 becomes roughly "35 %", depending on culture.
                d(this.OneWayBind(ViewModel, vm => vm.Chance , v => v.Chance.Text, x => x.ToString("P0")));
                d(this.OneWayBind(ViewModel, vm => vm.ViewModels, v => v.SubComponents.ItemsSource));
                d(this.BindCommand(ViewModel, vm => vm.AddSubComponent, v => v.AddSubComponent));
                d(this.BindCommand(ViewModel, vm => vm.ShowHelp, v => v.ShowHelp2));          
                // The same ShowHelp command drives the ShowHelp2 button, and each time it
                // executes, a ChanceHelp control opens in a new window.
                d(this.WhenAnyObservable(v => v.ViewModel.ShowHelp).Subscribe(_ => this.ShowViewInNewWindow(new ChanceHelp(), "Chance Adequacy Matrix")));
            });            
        }
	}

    public class ChanceComponentViewModel : ReactiveObject, 
        IChanceViewModel<AggregateChance<SimpleChance>>,
        IHasRemovableViewModels<ChanceSubComponentViewModel>,
        IHasViewModels<ChanceSubComponentViewModel>,
        IRemovableViewModel
    { 
        public ChanceComponentViewModel(AggregateChance<SimpleChance> chanceModel)
        {
            Ensure.ArgumentNotNull(chanceModel, nameof(chanceModel));
            ChanceModel = chanceModel;

            // Each entry of ChanceModel.Components gets a ChanceSubComponentViewModel, and the
            // second lambda removes that sub-component's model from Components.
            this.InitializeViewModelCollection(ChanceModel.Components, 
                x => new ChanceSubComponentViewModel(x),
                vm => ChanceModel.Components.Remove(vm.ChanceModel));                
            // With change tracking on, ItemChanged fires when a property of a contained view model
            // changes, such as a sub-component's Chance, and that feeds the recalculation below.
            ViewModels.ChangeTrackingEnabled = true;

            AddSubComponent = ReactiveCommand.Create(() => Unit.Default);
            // The command only emits Unit; this subscription adds the new SimpleChance, which
            // starts with a chance value of 1.
            AddSubComponent.Subscribe(_ => ChanceModel.Components.Add(new SimpleChance(1D, null) { Description = "New chance sub-component" }));

            // Any of these three signals triggers a fresh call to ChanceModel.CalculateChance(),
            // and the result is published through the _Chance helper as the Chance property.
            Observable.Merge(
                ViewModels.ItemChanged.ToUnit(),
                this.WhenAnyValue(x => x.ViewModels).WhereNotNull().ToUnit(),
                ViewModels.ItemsRemoved.ToUnit())
                .Select(_ => ChanceModel.CalculateChance())
                .ToProperty(this, x => x.Chance, out _Chance);

            Remove = ReactiveCommand.Create(() => Unit.Default);
            ShowHelp = ReactiveCommand.Create(() => Unit.Default);
        } 

        private AggregateChance<SimpleChance> _ChanceModel;
        /// <summary>
        /// This helper backs the read-only Chance property and is assigned by ToProperty in the
        /// constructor.
        /// </summary>
        private readonly ObservableAsPropertyHelper<double> _Chance;        

        public ReactiveCommand<Unit, Unit> AddSubComponent { get; }

        public ReactiveCommand<Unit, Unit> ShowHelp { get; }

        public ReactiveUI.Legacy.IReactiveDerivedList<ChanceSubComponentViewModel> ViewModels { get; set; }

        public string Name
        {
            // With no model, the getter returns an empty string, and the setter writes through to
            // ChanceModel.Name.
            get => ChanceModel?.Name ?? string.Empty;
            set => this.RaiseAndSetIfChanged(ChanceModel, x => x.Name, value);
        }

        public string Notes
        {
            get => ChanceModel?.Notes ?? string.Empty;
            set => this.RaiseAndSetIfChanged(ChanceModel, x => x.Notes, value);
        }        

        public AggregateChance<SimpleChance> ChanceModel
        {
            get => _ChanceModel;
            set => this.RaiseAndSetIfChanged(ref _ChanceModel, value);
        }        

        public double Chance => _Chance.Value;

        public string Description
        {
            get => ChanceModel?.Description ?? string.Empty;
            set => this.RaiseAndSetIfChanged(ChanceModel, x => x.Description, value);
        }

        public ReactiveCommand<Unit, Unit> Remove { get; }
    }

    public class ChanceSubComponentViewModel : ReactiveObject,
        IChanceViewModel<SimpleChance>,
        IRemovableViewModel
    {
        public ChanceSubComponentViewModel(SimpleChance chanceModel)
        {
            ChanceModel = chanceModel;
            Remove = ReactiveCommand.Create(() => Unit.Default);
        }

        private SimpleChance _ChanceModel;
       
        public double Chance
        {
            // With no model, the chance reads as 1, and the setter writes straight into the
            // SimpleChance.
            get => ChanceModel?.Chance ?? 1D;
            set => this.RaiseAndSetIfChanged(ChanceModel, x => x.Chance, value);
        }

        public string Description
        {
            get => ChanceModel?.Description ?? string.Empty;
            set => this.RaiseAndSetIfChanged(ChanceModel, x => x.Description, value);
        }

        public ReactiveCommand<Unit, Unit> Remove { get; }

        public SimpleChance ChanceModel
        {
            get => _ChanceModel;
            set => this.RaiseAndSetIfChanged(ref _ChanceModel, value);
        }        
    }
}
