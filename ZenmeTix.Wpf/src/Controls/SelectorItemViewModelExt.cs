/*
 * Turns a reactive list of selector items into observables: one reports whether any item is
 * selected, the other emits each item whose selection may have changed. Both merge an initial
 * snapshot, IsSelected property changes on items, and list resets. Debug subscriptions echo each
 * stream under the caller's member name.
 */
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ReactiveUI;
using ReactiveUI.Legacy;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace ZenmeTix.Wpf.Controls
{
	public static class SelectorItemViewModelExt
	{
		public static IObservable<bool> HasSelections<T>(
			this IReactiveList<T> itemVms,
			[CallerMemberName] string debuggingLabel = null)
			where T : ISelectorItemViewModel
		{
			// Count is evaluated when HasSelections is called, not when the result is subscribed,
			// so a later subscriber first gets the state at creation.
			var notInitialized = Observable.Return(
				itemVms.Count(x => x.IsSelected) > 0);

			var itemSelectionChanged = itemVms
				.ItemChanged
				.Where(x => x.PropertyName == "IsSelected")
				.Select(a => itemVms.Count(x => x.IsSelected) > 0);

			// Resets recount all items, throttled by InputDelay on the main thread scheduler, so a
			// burst of resets yields one value.
			var collectionChanged = itemVms
				.ShouldReset
				.Select(a => itemVms.Count(x => x.IsSelected) > 0)
				.Throttle(UiConstants.InputDelay, RxApp.MainThreadScheduler);

			notInitialized.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::InitializedWithSelections => {(x ? "✔" : "no selections")}"));
			itemSelectionChanged.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::Item.IsSelectedChanged => {(x ? "✔" : "no selections")}"));
			collectionChanged.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::Collection.Reset => {(x ? "✔" : "no selections")}"));

			return  Observable.Merge(
				notInitialized,
				itemSelectionChanged,
				collectionChanged);
		}

		public static IObservable<T> ItemSelectionChanged<T>(
			this IReactiveList<T> itemVms,
			[CallerMemberName] string debuggingLabel = null)
			where T : ISelectorItemViewModel
		{
			Ensure.ArgumentNotNull(itemVms, nameof(itemVms));

			// Unlike the snapshot above, this enumerates the list at each subscription, emitting
			// every item with its current state.
			var notInitialized = itemVms.ToObservable();

			var itemSelectionChanged = itemVms
				.ItemChanged
				.Where(x => x.PropertyName == "IsSelected")
				.Select(x => x.Sender);

			var collectionChanged = itemVms
				.ShouldReset
				.SelectMany(a => itemVms.ToObservable());

			notInitialized.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::InitializedWithSelections => {x.Item} {(x.IsSelected ? "✔" : "❌")}"));
			itemSelectionChanged.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::Item.IsSelectedChanged => {x.Item} {(x.IsSelected ? "✔" : "❌")}"));
			collectionChanged.Subscribe(x => DebugHelper.Echo2($"{debuggingLabel}::Collection.Reset => {x.Item ?? "<NULL>"} {(x.IsSelected ? "✔" : "❌")}"));

			return Observable.Merge(
				notInitialized,
				itemSelectionChanged,
				collectionChanged);
		}
	}
}
