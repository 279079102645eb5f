/*
 * Declares a reactive user control for UniformViewModel that also implements
 * IDistributionParameterView. It uses a non-generic base class, and the shown class adds no
 * members of its own.
 */
using ReactiveUI;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ZenmeTix.Utility;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace ZenmeTix.Wpf.Controls
{
    public class ExpandedUniformViewBase : ReactiveUserControl<UniformViewModel>
    {

    }

    /// <summary>
    /// Interaction logic for ExpandedUniformView.xaml
    /// </summary>
    public partial class ExpandedUniformView : ExpandedUniformViewBase, IDistributionParameterView
    {
    }
}
