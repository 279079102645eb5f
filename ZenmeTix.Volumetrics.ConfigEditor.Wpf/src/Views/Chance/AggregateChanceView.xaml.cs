/*
 * A user control that creates its own AggregateChanceViewModel and, each time it is activated,
 * sets its ChanceModel from the "Universal" local template. It then feeds that model to the view
 * model, shows the view model's component list and wires the add button to AddComponent. Every
 * binding is handed to the activation disposer, so it is released when the view deactivates and
 * rebuilt on the next activation.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
	using ZenmeTix.Volumetrics.ConfigEditor.Wpf;
	using ZenmeTix.Volumetrics.Models;
	using ReactiveUI;
	using System.Windows;
	using System.Windows.Controls;

	public partial class AggregateChanceView : UserControl, IViewFor<AggregateChanceViewModel>
	{
		/// <summary>
		/// Holds the model the editor shows; the view model receives it through the one-way binding
		/// set up on activation.
		/// </summary>
		public static readonly DependencyProperty ChanceModelProperty =
			DependencyProperty.Register(nameof(ChanceModel),
				typeof(AggregateChance<AggregateChance<SimpleChance>>),
				typeof(AggregateChanceView),
				new PropertyMetadata(null));

		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel),
				typeof(AggregateChanceViewModel),
				typeof(AggregateChanceView),
				new PropertyMetadata(null));

		public AggregateChanceView()
		{
			this.InitializeComponent();
			this.ViewModel = new AggregateChanceViewModel();

			this.WhenActivated(d =>
			{
				// The indexer throws KeyNotFoundException if the configured templates have no
				// "Universal" entry. It runs on every activation, so returning to the view resets
				// the model to that template.
				this.ChanceModel = this.ViewModel.LocalChanceTemplates["Universal"];

				// This is set after ChanceModel is assigned above. WhenAnyValue emits the current
				// value on subscribe, so the template still reaches the view model.
				d(this.WhenAnyValue(v => v.ChanceModel).BindTo(this.ViewModel, vm => vm.ChanceModel));
				d(this.OneWayBind(this.ViewModel, vm => vm.ViewModels, v => v.SharedChanceComponents.ItemsSource));

				d(this.BindCommand(this.ViewModel, vm => vm.AddComponent, v => v.AddSubComponent));
			});
		}

		public AggregateChance<AggregateChance<SimpleChance>> ChanceModel
		{
			get => (AggregateChance<AggregateChance<SimpleChance>>)this.GetValue(ChanceModelProperty);
			set => this.SetValue(ChanceModelProperty, value);
		}

		public AggregateChanceViewModel ViewModel
		{
			get => (AggregateChanceViewModel)this.GetValue(ViewModelProperty);
			set => this.SetValue(ViewModelProperty, value);
		}

		/// <summary>
		/// ReactiveUI sets the view model through this untyped member. Any object that is not an
		/// AggregateChanceViewModel fails the cast.
		/// </summary>
		object IViewFor.ViewModel
		{
			get => this.ViewModel;
			set => this.ViewModel = (AggregateChanceViewModel)value;
		}
	}
}
