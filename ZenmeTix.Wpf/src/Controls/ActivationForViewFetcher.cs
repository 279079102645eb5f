/*
 * Reports WPF view activation to ReactiveUI: an element counts as active once it is loaded and
 * hit-test visible, and inactive when unloaded. GetAffinityForView claims every FrameworkElement
 * type, and GetActivationForView builds the bool stream that ReactiveUI's WhenActivated follows.
 */
using System;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
	public class ActivationForViewFetcher : IActivationForViewFetcher
	{
		public int GetAffinityForView(Type view)
		{
			// Returns 100 for FrameworkElement and its subclasses and 0 for everything else.
			if (typeof(FrameworkElement).GetTypeInfo().IsAssignableFrom(view.GetTypeInfo())) {
				return 100;
			}
			return 0;
		}

		public IObservable<bool> GetActivationForView(IActivatableView view)
		{
			var fe = view as FrameworkElement;
			if (fe == null) {
				// A view that is not a FrameworkElement gets an empty stream, so it never
				// activates.
				return Observable.Empty<bool>();
			}

			var loaded   = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(x => fe.Loaded += x, x => fe.Loaded -= x);
			var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(x => fe.Unloaded += x, x => fe.Unloaded -= x);
         
			// Switch drops a pending wait for IsHitTestVisible when Unloaded arrives first, and
			// DistinctUntilChanged stops repeated Loaded events from activating twice.
			return loaded.Select(_ => true)
			             .Merge(unloaded.Select(_ => false))
			             .Select(b => b ? fe.WhenAnyValue(x => x.IsHitTestVisible).SkipWhile(x => !x).Take(1) : Observable.Return(false)) // PS: This SkipWhile business leaves me waiting (holding a rose) till my controls FINALLY appear
			             .Switch()
			             .DistinctUntilChanged();
		}
	}
}
