/*
 * Shows the licence expiration date and the days left, and shows or collapses the whole control
 * depending on whether the licence is in its warning period. The constructor creates its own view
 * model. On activation it binds that view model to DataContext and three display properties. Each
 * binding is passed to the activation callback, so ReactiveUI disposes it on deactivation.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	/// <summary>
	/// Interaction logic for LicenseControl.xaml
	/// </summary>
	public partial class LicenseControl: UserControl, ReactiveUI.IViewFor<LicenseControlViewModel>
	{
		public LicenseControl()
		{
			InitializeComponent();
			// Assigned before WhenActivated so the bindings below already have a source when the
			// control activates.
			ViewModel = new LicenseControlViewModel();

			this.WhenActivated( d =>
			{
				d(this.WhenAnyValue( v => v.ViewModel )
					.BindTo( this, v => v.DataContext ));
				d(this.OneWayBind( ViewModel, vm => vm.License.Expiration, v => v.ExpirationDate.Text, x => x.ToShortDateString() ));
				// N0 adds group separators and drops decimals, so 1234 shows as "1,234" under an
				// en-US culture.
				d( this.OneWayBind( ViewModel, vm => vm.License.DaysUntilExpiration, v => v.DaysToExpiration.Text, x => x.ToString( "N0" ) ) );
				// Collapsed rather than Hidden, so outside the warning period the control takes up
				// no layout space.
				d(this.OneWayBind( ViewModel, vm => vm.WithinWarningPeriod, v => v.LicenseControlRoot.Visibility,
					x => x ? Visibility.Visible : Visibility.Collapsed ));
			} );
		}

		#region Dependency Property definitions

		public LicenseControlViewModel ViewModel
		{
			get => (LicenseControlViewModel)GetValue( ViewModelProperty );
			set => SetValue( ViewModelProperty, value );
		}

		// Using a DependencyProperty as the backing store for ViewModel.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register( "ViewModel", typeof( LicenseControlViewModel ), typeof( LicenseControl ), new PropertyMetadata(null) );

		#endregion Dependency Property definitions

		/// <summary>
		/// This is the non-generic IViewFor member that ReactiveUI uses. Assigning an object that
		/// is not a LicenseControlViewModel throws InvalidCastException.
		/// </summary>
		object ReactiveUI.IViewFor.ViewModel
		{
			get => ViewModel;
			set => ViewModel = (LicenseControlViewModel)value;
		}
	}
}
