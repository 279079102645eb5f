/*
 * Non-generic base giving ExpandedPercentilesView a ReactiveUserControl typed to
 * WithPercentilesViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
	public class ExpandedPercentilesViewBase
		: ReactiveUI.ReactiveUserControl<WithPercentilesViewModel> { }
}
