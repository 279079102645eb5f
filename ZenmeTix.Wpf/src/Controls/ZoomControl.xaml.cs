/*
 * Keeps a zoom percentage in two-way sync with a ZoomControlViewModel, shows it on a slider and a
 * text box, and turns it into a ScaleTransform on an attached element. The view model is created
 * in the constructor, but every binding is made inside WhenActivated and disposed when the control
 * is deactivated. Zoom goes to Scale by dividing by 100. Scale then drives the X and Y factors of
 * the transform set as the attached element's LayoutTransform.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Wpf.Converters;
using System.Windows.Media;

using ReactiveUI;

using Splat;

namespace ZenmeTix.Wpf.Controls {
    public partial class ZoomControl : UserControl, IViewFor<ZoomControlViewModel> {

        /// <summary>
        /// Stays null until AttachedElement is set, so the Scale bindings below must filter on it.
        /// </summary>
        ScaleTransform scaler;
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ZoomControlViewModel), typeof(ZoomControl), new PropertyMetadata(null));
        public ZoomControlViewModel ViewModel
        {
            get { return (ZoomControlViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ZoomControlViewModel)value; }
        }

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(ZoomControl), new PropertyMetadata(100.0));
        /// <summary>
        /// Gets or sets the zoom percentage to apply. 
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(ZoomControl), new PropertyMetadata(1.0));
        /// <summary>
        /// Gets he scale factor converted from the zoom percentage. 
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        public static readonly DependencyProperty AttachedElementProperty = DependencyProperty.Register("AttachedElement", typeof(FrameworkElement), typeof(ZoomControl), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the element this control's zoom property will update.
        /// </summary>
        public FrameworkElement AttachedElement
        {
            get { return (FrameworkElement)GetValue(AttachedElementProperty); }
            set { SetValue(AttachedElementProperty, value); }
        }

        /// <summary>
        /// Constructor for <see cref="ZoomControl"/>; sets up the <see cref="ScaleTransform"/> assigned 
        /// to the <see cref="AttachedElement"/>.
        /// </summary>
        public ZoomControl()
        {
            InitializeComponent();
            this.ViewModel = new ZoomControlViewModel();

            this.WhenActivated(d => {
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));
                d(this.Bind(this.ViewModel, vm => vm.Zoom, v => v.Zoom));
                // Percentage to factor: a Zoom of 150 gives a Scale of 1.5.
                d(this.OneWayBind(this.ViewModel, vm => vm.Zoom, v => v.Scale, x => x / 100));
                // ZoomTypeConverter converts in both directions between the view model's Zoom and
                // the slider value.
                d(this.Bind(this.ViewModel, vm => vm.Zoom, v => v.ZoomSlider.Value, null, ZoomTypeConverter.Instance, ZoomTypeConverter.Instance));
                d(this.BindCommand(this.ViewModel, vm => vm.IncreaseZoom, v => v.IncreaseZoom));
                d(this.BindCommand(this.ViewModel, vm => vm.DecreaseZoom, v => v.DecreaseZoom));
                // Passes the zoom as a fraction (125 becomes 1.25) with the "0.##%" pattern to
                // fill the text box.
                d(this.WhenAnyValue(v => v.ViewModel.Zoom).Select(x => PercentageConverter.ConvertToString(x / 100, "0.##%")).BindTo(this, x => x.ZoomInput.Text));
                // Edited text returns to the view model, which throttles and parses it and clamps
                // it to 10–400 before setting Zoom. That change then rewrites this text box
                // through the binding above.
                d(this.WhenAnyValue(v => v.ZoomInput.Text).BindTo(this, x => x.ViewModel.ZoomText));

                // Initialize scaler
                d(this.WhenAnyValue(x => x.AttachedElement).WhereNotNull().Subscribe(element => {
                    // Starting from the current Scale makes the element appear at the present zoom
                    // at once, not at 1:1.
                    scaler = new ScaleTransform(Scale, Scale);
                    element.LayoutTransform = scaler;
                }));
                // Changes to Scale that come before any element is attached are skipped here; the
                // scaler picks up that value when it is created.
                d(this.WhenAnyValue(x => x.Scale).Where(_ => scaler != null).BindTo(this, x => x.scaler.ScaleX));
                d(this.WhenAnyValue(x => x.Scale).Where(_ => scaler != null).BindTo(this, x => x.scaler.ScaleY));
            });
        }
    }
}
