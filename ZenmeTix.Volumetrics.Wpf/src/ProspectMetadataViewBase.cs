using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    ///     This serves as the base class for the XAML markup and codebehind definitions of the
    ///     ProspectMetadataView class. It is required because Binding any properties on the ViewModel
    ///     in XAML would fail if the base class did not implement IViewFor[ProspectMetadataViewModel].
    /// </summary>
    /// <seealso cref="UserControl" />
    /// <seealso cref="IViewFor{ProspectMetadataViewModel}" />
    public class ProspectMetadataViewBase : ReactiveUserControl<ProspectMetadataViewModel>
    {
        /// <summary>
        ///     Initialize a new instance of the ProspectMetadataViewBase type.
        /// </summary>
        public ProspectMetadataViewBase()
        {
        }
    }
}
