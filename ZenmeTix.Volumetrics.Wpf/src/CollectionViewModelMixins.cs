/*
 * Builds view-model lists that follow a source collection through ReactiveUI's derived
 * collections, and merges per-item signals (a Remove stream or a chosen command) into one stream.
 * Each stream is rebuilt from the current items on every Changed notification of the derived list.
 * The removable overloads wire that stream to removeAction, then reset the list so the stream is
 * first built from the initial items.
 */
namespace ZenmeTix.Volumetrics.Wpf.Views {
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using ReactiveUI.Legacy;
    
    using ZenmeTix.Volumetrics.Models;
    
    public static class CollectionViewModelMixins {
        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasViewModels<TViewModel> collectionVM, IList<T> baseCollection,
            Func<T, TViewModel> selector,
            Func<TViewModel, TViewModel, int> orderer = null
        ) where TViewModel : class {
            // The derived list calls selector once for each source item, and orderer, when given,
            // sorts the resulting view models.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(x => selector(x), orderer: orderer);
        }

        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasRemovableViewModels<TViewModel> collectionVM, IList<T> baseCollection,
            Func<T, int, TViewModel> selector, Action<TViewModel> removeAction,
            Func<TViewModel, TViewModel, int> orderer = null
        ) where TViewModel : IRemovableViewModel {
            // Each item's position comes from baseCollection.IndexOf, which returns the first
            // match, so for source ["a", "b", "a"] the selector receives indexes 0, 1 and 0.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(x => selector(x, baseCollection.IndexOf(x)), orderer: orderer);
            
            collectionVM.ViewModelRemoved().Subscribe(x => removeAction(x));
            // The removal stream only subscribes to items after a Changed notification. Reset
            // raises one, so Remove on items that exist at setup is heard before the list first
            // changes.
            collectionVM.ViewModels.Reset();
        }

        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasRemovableViewModels<TViewModel> collectionVM, IEnumerable<T> baseCollection,
            Func<T, TViewModel> selector, Action<TViewModel> removeAction,
            Func<TViewModel, TViewModel, int> orderer = null
        ) where TViewModel : IRemovableViewModel {
            // The same wiring for a source that is only enumerable, so the selector gets no index.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(x => selector(x), orderer: orderer);

            collectionVM.ViewModelRemoved().Subscribe(x => removeAction(x));
            collectionVM.ViewModels.Reset();
        }

        
        public static IObservable<TViewModel> ViewModelRemoved<TViewModel>(
            this IHasRemovableViewModels<TViewModel> collectionVM
        ) where TViewModel : IRemovableViewModel {
            // Each Changed notification builds a new merged stream over the current items, and
            // Switch drops the previous one. Items that have left the list stop reporting, and new
            // items start reporting.
            return collectionVM.ViewModels.Changed.Select(_ => WhenAnyRemoved(collectionVM)).Switch();
        }

        private static IObservable<TViewModel> WhenAnyRemoved<TViewModel>(
            IHasRemovableViewModels<TViewModel> collectionVM
        ) where TViewModel : IRemovableViewModel {
            // Every Remove emission is mapped to the view model that raised it, so the merged
            // stream tells subscribers which item asked to be removed.
            return collectionVM.ViewModels.Select(x => x.Remove.Select(_ => x)).Merge();
        }


        public static IObservable<TViewModel> ViewModelCommanded<TViewModel>(
            this IHasViewModels<TViewModel> collectionVM,
            Func<TViewModel, ReactiveUI.ReactiveCommand<object, object>> commandProperty
        ) {
            // This follows the same Changed and Switch pattern, with commandProperty choosing
            // which command of each item to watch. The emitted item is the view model whose
            // command executed.
            return collectionVM.ViewModels.Changed.Select(x => WhenAnyCommand(collectionVM, commandProperty)).Switch();
        }

        public static IObservable<TViewModel> ViewModelCommanded<TViewModel>(
            this IReadOnlyReactiveList<TViewModel> viewModels,
            Func<TViewModel, ReactiveUI.ReactiveCommand<object, object>> commandProperty
        ) {
            // This overload takes a bare list rather than its holder, and it reads the list's
            // items again on each Changed notification.
            return viewModels.Changed.Select(a => viewModels.Select(vm => commandProperty(vm).Select(__ => vm)).Merge()).Switch();
        }

        private static IObservable<TViewModel> WhenAnyCommand<TViewModel>(
            IHasViewModels<TViewModel> collectionVM,
            Func<TViewModel, ReactiveUI.ReactiveCommand<object, object>> commandProperty
        ) {
            return collectionVM.ViewModels.Select(x => commandProperty(x).Select(_ => x)).Merge();
        }
    }
}
