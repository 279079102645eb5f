/*
 * A WPF control that shows elapsed time from an ElapsedTimeLabelViewModel it creates for itself.
 * It re-exposes that view model's start, stop and reset commands as plain ICommand properties. On
 * activation it mirrors ViewModel into DataContext and renders ElapsedTime as hours, minutes and
 * seconds.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
    /// <summary>
    /// Interaction logic for ElapsedTimeControl.xaml
    /// </summary>
    public partial class ElapsedTimeControl : UserControl, IViewFor<ElapsedTimeLabelViewModel> {
	    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
			nameof(ViewModel),
		    typeof(ElapsedTimeLabelViewModel),
		    typeof(ElapsedTimeControl),
		    new PropertyMetadata(null)
	    );

	    /// <summary>
	    /// These getters read ViewModel on every access, so they throw a NullReferenceException if
	    /// ViewModel has been set to null.
	    /// </summary>
	    public ICommand Start { get => ViewModel.Start; }
		public ICommand Stop { get => ViewModel.Stop; }
	    public ICommand Reset { get => ViewModel.Reset; }

	    public ElapsedTimeLabelViewModel ViewModel {
		    get { return (ElapsedTimeLabelViewModel)GetValue( ViewModelProperty ); }
		    set { SetValue( ViewModelProperty, value ); }
	    }

	    object IViewFor.ViewModel {
		    get => ViewModel;
		    set => ViewModel = (ElapsedTimeLabelViewModel) value;
	    }

	    public ElapsedTimeControl() {
            InitializeComponent();
            ViewModel = new ElapsedTimeLabelViewModel();
            this.WhenActivated(d => {
                // Pushes each new ViewModel into DataContext. DataContext-based bindings in the
                // markup therefore follow a replaced view model.
                d( this.WhenAnyValue( v => v.ViewModel).BindTo( this, v => v.DataContext) );
                // The colons are escaped because TimeSpan custom formats need it. "hh" is only the
                // hours component, so days are dropped: 1 day 2:03:04 shows as 02:03:04.
                d( this.OneWayBind( ViewModel, vm => vm.ElapsedTime, v => v.ElapsedTime.Text, x => x.ToString("hh\\:mm\\:ss") ) );
            });
        }
    }
}
