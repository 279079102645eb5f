/*
 * Reactive helpers over ReactiveUI collections and objects. The two WhenAny variants watch one
 * property on every item of a collection and rebuild their subscriptions whenever the collection
 * changes. Fill replaces a list's contents with notifications suppressed, and ToReactiveList
 * converts a list or reuses it. RaiseAndSetIfChanged writes a value through a property chain on a
 * separate storage object while raising change notifications on the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

using ZenmeTix.Helpers;

using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Wpf
{
    public static class ReactiveObjectExtensions
    {
        public static IObservable<TViewModel> WhenAny<TViewModel, TProperty>(this IReactiveCollection<TViewModel> rxList,
                                                                             Expression<Func<TViewModel, TProperty>> propertyExpression,
                                                                             Func<TProperty, bool> predicate = null
            )
        {
            // A missing predicate accepts every value.
            predicate = predicate ?? (x => true);
            // Each collection change, plus one start signal from StartWith, builds a merged stream
            // over the items present at that moment; it emits an item whenever that item's
            // property passes the predicate. Switch drops the previous merged stream, so removed
            // items stop being watched and added items start being watched. Because WhenAnyValue
            // emits the current value on subscription, every rebuild also emits again each item
            // whose value passes.
            return rxList.Changed
                         .Select(_ => 0).StartWith(0)
                         .Select(_ => rxList.Select(vm => vm.WhenAnyValue(propertyExpression)
                                                            .Where(val => predicate(val))
                                                            .Select(__ => vm)
                         ).Merge()
            ).Switch();
        }

        public static IObservable<TProperty> WhenAnyValue<TViewModel, TProperty>(this IReactiveCollection<TViewModel> rxList,
                                                                                 Expression<Func<TViewModel, TProperty>> propertyExpression
            )
        {
            // Uses the same rebuild-and-switch scheme as WhenAny, but emits the property values
            // themselves with no filter, so the item that produced a value is not known.
            return rxList.Changed
                         .Select(_ => 0).StartWith(0)
                         .Select(_ => rxList.Select(vm => vm.WhenAnyValue(propertyExpression)
                         ).Merge()
            ).Switch();
        }

        public static IReactiveList<TTarget> Fill<TTarget, TSource>(this IReactiveList<TTarget> target,
                                                                    IEnumerable<TSource> source,
                                                                    Func<TSource, TTarget> selector
            )
        {
            return FillImpl(target, source, selector);
        }

        public static IReactiveList<T> Fill<T>(this IReactiveList<T> target, IEnumerable<T> source)
        {
            return FillImpl(target, source, x => x);
        }

        private static IReactiveList<TTarget> FillImpl<TTarget, TSource>(IReactiveList<TTarget> target,
                                                                         IEnumerable<TSource> source,
                                                                         Func<TSource, TTarget> selector
            )
        {
            Ensure.ArgumentNotNull(target, "target");
            Ensure.ArgumentNotNull(source, "source");
            Ensure.ArgumentNotNull(selector, "selector");

            // Clearing and adding run with change notifications suppressed, so observers are not
            // sent one change per item. If the selector throws partway, the target keeps the items
            // added before the failure.
            using(target.SuppressChangeNotifications())
            {
                target.Clear();

                foreach(var item in source)
                {
                    target.Add(selector(item));
                }
            }

            return target;
        }

        public static ReactiveUI.Legacy.ReactiveList<T> ToReactiveList<T>(this IList<T> source)
        {
            if(source == null)
            {
                return new ReactiveUI.Legacy.ReactiveList<T>();
            }

            // An existing ReactiveList comes back as the same instance; any other list gets a new
            // ReactiveList built from its items, and null gets an empty one.
            return source as ReactiveUI.Legacy.ReactiveList<T> ?? new ReactiveUI.Legacy.ReactiveList<T>(source);
        }

        /// <summary>
        ///     Similar to RaiseSetIfChanged except stores the value in a library object, and returns the new value.
        /// </summary>
        /// <typeparam name="TObj">Container object type</typeparam>
        /// <typeparam name="TStore">Container object type</typeparam>
        /// <typeparam name="TRet">Property type</typeparam>
        /// <param name="This">The container object.</param>
        /// <param name="storage">The container object for this particular property.</param>
        /// <param name="propertyExpression">The property that  will be set: eg. x => x.UnitOfMeasurement</param>
        /// <param name="newValue">The new value to be stored.</param>
        /// <param name="propertyName">Property name calculated by the compiler.</param>
        /// <returns>The new value.</returns>
        public static TRet RaiseAndSetIfChanged<TObj, TStore, TRet>(this TObj This, TStore storage,
                                                                    Expression<Func<TStore, TRet>> propertyExpression,
                                                                    TRet newValue,
                                                                    [CallerMemberName] string propertyName = null
            ) where TObj : IReactiveObject
        {
            TRet current;
            // Rewrites the lambda body and turns it into the chain of member accesses to follow
            // from storage.
            var parentObject = ZenmeTix.Helpers.Reflection.Rewrite(propertyExpression.Body).GetExpressionChain();

            // The success flag of the read is ignored, so if the chain cannot be read, current
            // keeps its default and is compared in that state.
            ZenmeTix.Helpers.Reflection.TryGetValueForPropertyChain(out current, storage, parentObject);

            if(EqualityComparer<TRet>.Default.Equals(current, newValue))
            {
                return newValue;
            }

            // Notifications use the caller's propertyName, not the storage path. They surround the
            // write, so Changing observers still see the old value and Changed observers see the
            // new one.
            This.RaisePropertyChanging(propertyName);

            ZenmeTix.Helpers.Reflection.TrySetValueToPropertyChain(storage, parentObject, newValue, true);

            This.RaisePropertyChanged(propertyName);

            return newValue;
        }
    }
}
