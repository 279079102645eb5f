/*
 * Code-behind for the trap style help view; it has no logic beyond loading its XAML through
 * InitializeComponent.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;


namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AxNP
{
    /// <summary>
    /// Interaction logic for TrapStyleHelpView.xaml
    /// </summary>
    public partial class TrapStyleHelpView : UserControl
    {
        public TrapStyleHelpView()
        {
            this.InitializeComponent();
        }
    }
}
