/*
 * Code-behind for a user control with one bindable text property, Message, which reads "Loading…"
 * until a value is set.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    public partial class LoadingOverlay : UserControl
    {
        /// <summary>
        /// Create and initialize a new LoadingOverlay.
        /// </summary>
        public LoadingOverlay()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// As a dependency property, Message can be bound from XAML, and GetValue returns the
        /// metadata default when nothing is assigned.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(string), typeof(LoadingOverlay),
            new PropertyMetadata("Loading…"));
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        

         
    }
}
