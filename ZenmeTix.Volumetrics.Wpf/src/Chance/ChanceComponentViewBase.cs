/*
 * Base control binding a ChanceComponentViewModel through ReactiveUserControl; it adds no behavior
 * of its own.
 */
using System.Dynamic;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

using ZenmeTix;
using ZenmeTix.Volumetrics.Models;

using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
	public class ChanceComponentViewBase : ReactiveUserControl<ChanceComponentViewModel>
	{
		public ChanceComponentViewBase()
		{
		}
	}
}
