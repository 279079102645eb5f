/*
 * A WPF control that shows one row of distribution statistics: a description label, the P99, P90,
 * P50, mean, P10 and P01 cells, and the P10/P90 ratio. Dependency properties set the label width,
 * the cell minimum width, whether the header is visible, and a fallback number formatter. On
 * activation it binds the view model's statistics through a formatter chain. It also runs the view
 * model's CalculateStatistics command automatically once that command can execute. All of these
 * subscriptions go into the activation disposables.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls {
    /// <summary>
    /// Interaction logic for StatisticsOneLine.xaml
    /// </summary>
    public partial class StatisticsOneLine : UserControl, IViewFor<StatisticsOneLineViewModel> {
	    /// <summary>
	    /// Rounds to a whole number with group separators. Under a culture that groups with commas,
	    /// 12345.6 becomes "12,346".
	    /// </summary>
	    private static readonly Func<double, string> defaultInstanceToViewConversion = x => x.ToString("N0");

	    /// <summary>
	    /// Each instance can replace this formatter. A view model's ValueFormatter takes precedence
	    /// over it, and setting it to null falls back to N0.
	    /// </summary>
	    public static readonly DependencyProperty InstanceToViewConversionProperty = DependencyProperty.Register(
			nameof(InstanceToViewConversion),
		    typeof(Func<double, string>),
		    typeof(StatisticsOneLine),
		    new PropertyMetadata(defaultInstanceToViewConversion)
	    );

	    public Func<double, string> InstanceToViewConversion {
		    get { return (Func<double, string>)GetValue( InstanceToViewConversionProperty ); }
		    set { SetValue( InstanceToViewConversionProperty, value ); }
	    }

		public static readonly DependencyProperty CellMinWidthProperty = DependencyProperty.Register(
			nameof(CellMinWidth),
			typeof(double),
			typeof(StatisticsOneLine),
			new PropertyMetadata(50d)
		);

		public double CellMinWidth {
			get { return (double)GetValue( CellMinWidthProperty ); }
			set { SetValue( CellMinWidthProperty, value ); }
		}

		/// <summary>
		/// The header row starts collapsed, so it must be set to Visible to be shown.
		/// </summary>
		public static readonly DependencyProperty HeaderVisibilityProperty = DependencyProperty.Register(
			nameof(HeaderVisibility),
			typeof(Visibility),
			typeof(StatisticsOneLine),
			new PropertyMetadata(Visibility.Collapsed)
		);

		public Visibility HeaderVisibility {
			get { return (Visibility)GetValue( HeaderVisibilityProperty ); }
			set { SetValue( HeaderVisibilityProperty, value ); }
		}

		public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register(
			nameof(LabelWidth),
			typeof(double),
			typeof(StatisticsOneLine),
			new PropertyMetadata(80d)
		);

		public double LabelWidth {
			get { return (double)GetValue( LabelWidthProperty ); }
			set { SetValue( LabelWidthProperty, value ); }
		}
		
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
			nameof(ViewModel),
		    typeof(StatisticsOneLineViewModel),
		    typeof(StatisticsOneLine),
		    new PropertyMetadata(null)
	    );

	    public StatisticsOneLineViewModel ViewModel {
		    get { return (StatisticsOneLineViewModel)GetValue( ViewModelProperty ); }
		    set { SetValue( ViewModelProperty, value ); }
	    }

	    object IViewFor.ViewModel {
		    get => ViewModel;
		    set => ViewModel = (StatisticsOneLineViewModel) value;
	    }
		
	    public StatisticsOneLine() {
            InitializeComponent();

            this.WhenActivated(disposables => {
	            // one-way bindings
	            disposables.Add(this.OneWayBind( ViewModel, vm => vm.Description, v => v.LabelTextBlock.Text ));
	            // The label and the header spacer share LabelWidth, so they stay the same width
	            // whenever it changes.
	            disposables.Add(this.WhenAnyValue( v => v.LabelWidth).BindTo( this, v => v.LabelTextBlock.Width));
	            disposables.Add(this.WhenAnyValue( v => v.LabelWidth).BindTo( this, v => v.HeaderSpacer.Width));
				// formatValue runs only when the bound statistic changes. A new ValueFormatter or
				// InstanceToViewConversion therefore shows up only after the next statistics
				// update.
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P99, v => v.P99.Text, x => formatValue(x) ));
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P90, v => v.P90.Text, x => formatValue(x) ));
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P50, v => v.P50.Text, x => formatValue(x) ));
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.Mean, v => v.Mean.Text, x => formatValue(x) ));
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P10, v => v.P10.Text, x => formatValue(x) ));
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P01, v => v.P01.Text, x => formatValue(x) ));
				// The ratio always uses two decimals and bypasses the formatter chain, so 0.2345
				// shows as "0.23".
				disposables.Add(this.OneWayBind( ViewModel, vm => vm.Statistics.P10P90Ratio, v => v.P10P90Ratio.Text, x => x.ToString("N2") ));
	            
				// Execute calculation automatically when it can
	            disposables.Add(autoExecCommandWhenItCanExecute());

				// Ends the activation block. What follows only declares local functions, which are
				// used above.
				return;
	            // local functions
                IDisposable autoExecCommandWhenItCanExecute() {
					// Holds the subscription of the latest command execution. Assigning a new one
					// disposes the previous one.
					var subscriptionDisposable = new SerialDisposable();
	                // For each non-null command, this waits for the first true CanExecute, then
	                // executes once and subscribes. Switch abandons that wait when a new command
	                // replaces an earlier one, so each assigned command runs automatically at most
	                // once.
	                this.WhenAnyValue(x => x.ViewModel.CalculateStatistics)
                        .WhereNotNull()
                        .Select(cmd =>
                            cmd.CanExecute
                                .Where(canExec => canExec)
                                .FirstAsync()
                                .Select(_ => cmd.Execute().Subscribe())
                        ).Switch()
						.Subscribe(disp => { subscriptionDisposable.Disposable = disp; });
	                // Deactivation disposes this, and with it the most recent execution's
	                // subscription.
	                return subscriptionDisposable;
                }
	            // Precedence is the view model's ValueFormatter, then this control's
	            // InstanceToViewConversion, then "N0".
	            string formatValue(double value) {
		            if (ViewModel?.ValueFormatter != null) return ViewModel.ValueFormatter.Invoke(value);
		            if (InstanceToViewConversion != null) return InstanceToViewConversion.Invoke(value);
		            return value.ToString("N0");
	            }
			});
        }
	}
}
