/*
 * Builds view-model collections that follow a source list, and turns per-item observables into
 * single collection-wide streams. The InitializeViewModelCollection overloads assign a derived
 * collection to ViewModels. The removable-item overloads then subscribe removeAction to
 * ViewModelRemoved and call Reset. ViewModelRemoved and ViewModelCommanded rebuild a merged stream
 * of every item's Remove or chosen command each time the collection's Changed fires. Switch drops
 * the stream built from the older item set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views {
  public static class CollectionViewModelMixins {
    public static void InitializeViewModelCollection<T, TViewModel>(this IHasViewModels<TViewModel> collectionVM, IList<T> baseCollection, Func<T, TViewModel> selector, Func<TViewModel, TViewModel, int> orderer = null) where TViewModel : class {
      // Each source item is mapped through selector into the derived collection; when an orderer
      // is given it is passed through to sort the view models.
      collectionVM.ViewModels = ObservableCollectionMixin.CreateDerivedCollection<T, TViewModel>(baseCollection, x => selector(x), orderer: orderer);
    }

    public static void InitializeViewModelCollection<T, TViewModel>(this IHasRemovableViewModels<TViewModel> collectionVM, IList<T> baseCollection, Func<T, int, TViewModel> selector, Action<TViewModel> removeAction, Func<TViewModel, TViewModel, int> orderer = null) where TViewModel : IRemovableViewModel {
      // The selector also receives the item's position from IndexOf, a linear search per item, so
      // duplicate items such as a, b, a both get index 0.
      collectionVM.ViewModels = ObservableCollectionMixin.CreateDerivedCollection<T, TViewModel>(baseCollection, x => selector(x, baseCollection.IndexOf(x)), orderer: orderer);
      collectionVM.ViewModelRemoved().Subscribe(x => {
        removeAction(x);
      });
      // ViewModelRemoved only emits after Changed fires, so Reset is called after subscribing to
      // push a change through and wire up the items already present.
      collectionVM.ViewModels.Reset();
    }

    /// <summary>
    /// Same as the indexed overload but for any enumerable, so the selector gets no position.
    /// </summary>
    public static void InitializeViewModelCollection<T, TViewModel>(this IHasRemovableViewModels<TViewModel> collectionVM, IEnumerable<T> baseCollection, Func<T, TViewModel> selector, Action<TViewModel> removeAction, Func<TViewModel, TViewModel, int> orderer = null) where TViewModel : IRemovableViewModel {
      collectionVM.ViewModels = ObservableCollectionMixin.CreateDerivedCollection<T, TViewModel>(baseCollection, x => selector(x), orderer: orderer);
      collectionVM.ViewModelRemoved().Subscribe(x => {
        removeAction(x);
      });
      collectionVM.ViewModels.Reset();
    }

    /// <summary>
    /// An item's Remove emission is reported with that item, but only for items present at the
    /// latest Changed notification.
    /// </summary>
    public static IObservable<TViewModel> ViewModelRemoved<TViewModel>(this IHasRemovableViewModels<TViewModel> collectionVM) where TViewModel : IRemovableViewModel {
      return collectionVM.ViewModels.Changed
        .Select(_ => WhenAnyRemoved(collectionVM))
        .Switch();
    }

    static IObservable<TViewModel> WhenAnyRemoved<TViewModel>(IHasRemovableViewModels<TViewModel> collectionVM) where TViewModel : IRemovableViewModel {
      // Each item's Remove observable is projected to yield the item itself, and Merge combines
      // them so any item's removal comes out on one stream.
      return collectionVM.ViewModels
        .Select(x => x.Remove.Select(_ => x))
        .Merge();
    }

    /// <summary>
    /// commandProperty picks which command of each item to watch; the result emits the item whose
    /// command produced a value.
    /// </summary>
    public static IObservable<TViewModel> ViewModelCommanded<TViewModel>(this IHasViewModels<TViewModel> collectionVM, Func<TViewModel, ReactiveCommand<object, object>> commandProperty) {
      return collectionVM.ViewModels.Changed
        .Select(_ => WhenAnyCommand(collectionVM, commandProperty))
        .Switch();
    }

    /// <summary>
    /// Same as the IHasViewModels overload but works directly on a read-only reactive list.
    /// </summary>
    public static IObservable<TViewModel> ViewModelCommanded<TViewModel>(this IReadOnlyReactiveList<TViewModel> viewModels, Func<TViewModel, ReactiveCommand<object, object>> commandProperty) {
      return viewModels.Changed
        .Select(_ => {
          return viewModels.Select(vm => commandProperty(vm).Select(__ => vm)).Merge();
        })
        .Switch();
    }

    static IObservable<TViewModel> WhenAnyCommand<TViewModel>(IHasViewModels<TViewModel> collectionVM, Func<TViewModel, ReactiveCommand<object, object>> commandProperty) {
      return collectionVM.ViewModels
        .Select(x => {
          return commandProperty(x).Select(_ => x);
        })
        .Merge();
    }
  }
}
