/*
 * Shows a MaterialDesign dialog body whose title, description and button row come from an
 * AlertDialogViewModel built from the constructor arguments. When the view model's ButtonCommand
 * emits a button index, the control raises DialogHost's close command with that index. The host
 * then closes and hands the index back as the dialog result.
 */
namespace ZenmeTix.Wpf.Dialogs
{
	using MaterialDesignThemes.Wpf;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Reactive.Disposables;
	
	using ReactiveUI;

	public partial class AlertDialog : UserControl, IViewFor<AlertDialogViewModel>, IActivatableView
	{
		public AlertDialog(string title, string description, string[] captions)
		{
			InitializeComponent();
			
			this.ViewModel = new AlertDialogViewModel(title, description, captions);
			
			// Subscribed once here, outside activation, so the subscription lasts as long as the
			// control. The target is this control, so the routed close command bubbles up to the
			// enclosing DialogHost.
			this.ViewModel.ButtonCommand.Subscribe(ndx => DialogHost.CloseDialogCommand.Execute(ndx, this));
			
			this.WhenActivated(d =>
			{
				// DataContext mirrors ViewModel so that plain XAML bindings, such as those in the
				// button template, can reach the view model.
				d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
				
				// Bind label and button stuff
				d(this.Bind(this.ViewModel, vm => vm.Title, v => v.Title.Text));
				d(this.Bind(this.ViewModel, vm => vm.Description, v => v.Description.Text));
				d(this.OneWayBind(this.ViewModel, vm => vm.Buttons, v => v.Buttons.ItemsSource));
			});
		}
		
		#region ViewModel
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(AlertDialogViewModel), typeof(AlertDialog), new PropertyMetadata(null));
		public AlertDialogViewModel ViewModel
		{
			get { return (AlertDialogViewModel)this.GetValue(ViewModelProperty); }
			set { this.SetValue(ViewModelProperty, value); }
		}
		object IViewFor.ViewModel
		{
			get { return this.ViewModel; }
			// A null value passes through, but a non-null value of another type makes the cast
			// throw.
			set { this.ViewModel = (AlertDialogViewModel)value; }
		}
		#endregion
	}
}
