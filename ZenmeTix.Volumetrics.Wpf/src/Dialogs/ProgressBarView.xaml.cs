namespace ZenmeTix.Volumetrics.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView
    {
        /// <summary>
        /// Code-behind only loads the layout defined in XAML.
        /// </summary>
        public ProgressBarView()
        {
            InitializeComponent();
        }
    }
}
