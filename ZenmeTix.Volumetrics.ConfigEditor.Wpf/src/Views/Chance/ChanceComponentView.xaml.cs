/*
 * The view for one chance component. On activation it makes its view model the DataContext, binds
 * the name and description in both directions, and shows the component's chance as a rounded
 * percentage. It also lists the sub-components and wires the add, remove and both help buttons to
 * commands. A Chance of 0.356 with format P0 is shown as 36 with the current culture's percent
 * sign.
 */
namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Chance
{
	using ZenmeTix.Helpers;
	using ZenmeTix.Volumetrics.ConfigEditor.Wpf;
	using ZenmeTix.Volumetrics.Models;
	using ZenmeTix.Volumetrics.Wpf.Views.Chance;
	using ZenmeTix.Wpf;
	using ReactiveUI;
	using System;
	using System.Windows;
	using System.Windows.Controls;

	public partial class ChanceComponentView : UserControl, IViewFor<ChanceComponentViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel),
				typeof(ChanceComponentViewModel),
				typeof(ChanceComponentView),
				new PropertyMetadata(null));

		public ChanceComponentView()
		{
			this.InitializeComponent();

			this.WhenActivated(d =>
			{
				// Mirroring the view model into DataContext lets plain XAML bindings in this
				// control resolve against the same object as the ReactiveUI bindings.
				d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));

				d(this.Bind(this.ViewModel, vm => vm.Name, v => v.Name.Text));
				d(this.Bind(this.ViewModel, vm => vm.Description, v => v.Description.Text));
				d(this.OneWayBind(this.ViewModel, vm => vm.Chance, v => v.Chance.Text, x => x.ToString("P0")));

				d(this.OneWayBind(this.ViewModel, vm => vm.ViewModels, v => v.SubComponents.ItemsSource));

				d(this.BindCommand(this.ViewModel, vm => vm.AddSubComponent, v => v.AddSubComponent));
				d(this.BindCommand(this.ViewModel, vm => vm.ShowHelp, v => v.ShowHelp));
				// Both help buttons execute the same ShowHelp command, so they behave identically.
				d(this.BindCommand(this.ViewModel, vm => vm.ShowHelp, v => v.ShowHelp2));
				// The Remove command only returns Unit. Any removal depends on whoever observes
				// the command.
				d(this.BindCommand(this.ViewModel, vm => vm.Remove, v => v.Remove));
				// Either help button opens a fresh help window on every click.
				d(this.WhenAnyObservable(v => v.ViewModel.ShowHelp).Subscribe(_ => this.ShowViewInNewWindow(new ChanceHelp(), "Chance Adequacy Matrix")));
			});
		}

		public ChanceComponentViewModel? ViewModel
		{
			get => (ChanceComponentViewModel)this.GetValue(ViewModelProperty);
			set => this.SetValue(ViewModelProperty, value);
		}

		/// <summary>
		/// ReactiveUI sets the view model through this untyped member. Null is allowed, but any
		/// other type fails the cast.
		/// </summary>
		object? IViewFor.ViewModel
		{
			get => this.ViewModel;
			set => this.ViewModel = (ChanceComponentViewModel?)value;
		}
	}
}
