using ZenmeTix.Extensions;
using ReactiveUI;
using ReactiveUI.Legacy;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Converters;

namespace ZenmeTix.Wpf.Controls
{
    public partial class Selector : UserControl, IViewFor<ISelectorViewModel>
    {
        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(nameof(Mode),
            typeof(SelectorMode), typeof(Selector), new PropertyMetadata(SelectorMode.MultipleSelection));

        /// <summary>
        /// Identifies the ViewModel dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ISelectorViewModel), typeof(Selector), new PropertyMetadata(null));

        /// <summary>
        /// Creates and initializes a new Selector.
        /// </summary>
        public Selector()
        {
            InitializeComponent();



            // Bindings are made on activation and handed to the disposal callback, so they are
            // released when the control is deactivated instead of holding the view model alive.
            this.WhenActivated((d) =>
            {
                // The XAML resolves its bindings through DataContext, so it is kept equal to
                // whatever ViewModel is assigned, including a later replacement.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.ItemVMs, v => v.ItemList.ItemsSource));

                // The dependency property pushes its value into the view model; the default
                // MultipleSelection applies when the markup sets no Mode.
                d(this.WhenAnyValue(x => x.Mode).BindTo(this, x => x.ViewModel.Mode));



            });


        }




        /// <summary>
        /// Gets or sets the mode of this Selector.
        /// </summary>
        public SelectorMode Mode
        {
            get => (SelectorMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// Gets or sets the ViewModel of this Selector.
        /// </summary>
        public ISelectorViewModel ViewModel
        {
            get => (ISelectorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }



        /// <summary>
        /// IViewFor requires an untyped ViewModel; assigning an object that is not an
        /// ISelectorViewModel throws an InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ISelectorViewModel)value;
        }

        
    }
}
