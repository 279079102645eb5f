using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System;
using System.Reactive.Linq;
using Reactive = System.Reactive;

namespace ZenmeTix.Extensions
{
	public static class INCC
	{
		public static IObservable<T> WhenCollectionChanged<TCollection, T>(this TCollection incc)
			where TCollection : System.Collections.Generic.ICollection<T>, INotifyCollectionChanged =>
		WhenCollectionChangedRaw(incc)
			.SelectMany(x =>
				{
					if (x.EventArgs.Action == NotifyCollectionChangedAction.Remove)
					{
						return x.EventArgs.OldItems?.OfType<T>().ToObservable();
					}
					else if (x.EventArgs.NewItems != null && x.EventArgs.NewItems.Count > 0)
					{
						return x.EventArgs.NewItems.OfType<T>().ToObservable();
					}
					else if (x.EventArgs.Action == NotifyCollectionChangedAction.Reset && incc.Count > 0)
					{
						return incc.ToArray().ToObservable();
					}
					else if (x.EventArgs.Action == NotifyCollectionChangedAction.Reset && incc.Count < 1)
					{
						return Observable.Return<T>(default(T));
					}
					else
					{
						return Observable.Empty<T>();
					}
				})
			.StartWith(incc);

		public static IObservable<T> WhenCollectionChanged<T>(this T incc)
			where T : INotifyCollectionChanged =>
		WhenCollectionChangedRaw(incc)
			.Select(_ => incc)
			.StartWith(incc);

		public static IObservable<T> WhenItemAdded<TCollection, T>(this TCollection incc)
			where TCollection : System.Collections.Generic.ICollection<T>, INotifyCollectionChanged =>
		WhenCollectionChangedRaw(incc)
			.Where(x => x.EventArgs.Action == NotifyCollectionChangedAction.Add)
			.SelectMany(x => x.EventArgs?.NewItems?.OfType<T>());

		public static IObservable<T> WhenItemRemoved<TCollection, T>(this TCollection incc)
			where TCollection : System.Collections.Generic.ICollection<T>, INotifyCollectionChanged =>
		WhenCollectionChangedRaw(incc)
			.Where(x => x.EventArgs.Action == NotifyCollectionChangedAction.Remove)
			.SelectMany(x => x.EventArgs?.OldItems?.OfType<T>());

		/// <summary>
		/// Watch for any "change" item events in the collecion
		/// </summary>
		public static IObservable<Reactive.EventPattern<NotifyCollectionChangedEventArgs>> WhenCollectionChangedRaw(this INotifyCollectionChanged incc) =>
			Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
				handler =>
				{
					incc.CollectionChanged += handler;
				},
				handler =>
				{
					incc.CollectionChanged -= handler;
				}
			);

		/// <summary>
		/// Notify the UI that the collection has been completely reset
		/// </summary>
		public static void NotifyCollectionReset(this INotifyCollectionChanged collection, Action<NotifyCollectionChangedEventArgs> notify)
		{
			notify?.Invoke(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Notify the UI that an item has been inserted into the list
		/// </summary>
		public static void NotifyItemInserted<T>(this INotifyCollectionChanged collection, T newItem, int index, Action<NotifyCollectionChangedEventArgs> notify)
		{
			notify?.Invoke(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItem, index));
		}

		/// <summary>
		/// Notify the UI that an item has been replaced in the list
		/// </summary>
		public static void NotifyItemReplaced<T>(this INotifyCollectionChanged collection, T oldItem, T newItem, Action<NotifyCollectionChangedEventArgs> notify)
		{
			notify?.Invoke(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem));
		}

		/// <summary>
		/// Notify the UI that an item has been removed from the list
		/// </summary>
		public static void NotifyItemRemoved<T>(this INotifyCollectionChanged collection, T removedItem, int index, Action<NotifyCollectionChangedEventArgs> notify)
		{
			notify?.Invoke(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, index));
		}

		/// <summary>
		/// Notify the UI that an item has been moved in the list
		/// </summary>
		public static void NotifyItemMoved<T>(this INotifyCollectionChanged collection, T movedItem, int newIndex, int oldIndex, Action<NotifyCollectionChangedEventArgs> notify)
		{
			notify?.Invoke(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, movedItem, newIndex, oldIndex));
		}
	}
}
