using ReactiveUI.Legacy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using System.Reactive;

namespace ZenmeTix.Volumetrics.Wpf
{
    /// <summary>
    /// Handy tools for working with Collection view models.
    /// </summary>
    public static class CollectionViewModelMixins
    {
        /// <summary>
        /// Initializes and updates a VM based on a select function.
        /// </summary>
        /// <typeparam name="T">The base model.</typeparam>
        /// <typeparam name="TViewModel">The view model that <c>T</c> should
        /// transform into.</typeparam>
        /// <param name="collectionVM">The view model backed by a collection of
        /// view models.</param>
        /// <param name="baseCollection">The collection that the view model is
        /// subscribed to.</param>
        /// <param name="selector">Function to transfor <c>T</c> to
        /// <c>TViewModel</c></param>
        /// <param name="orderer">The function responsible for ordering view
        /// models</param>
        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasViewModels<TViewModel> collectionVM,
            IList<T> baseCollection,
            Func<T, TViewModel> selector,
            Func<TViewModel, TViewModel, int> orderer = null)
            where TViewModel : class
        {
            // The derived collection follows changes to baseCollection and maps each item through
            // selector, sorted by orderer when one is given.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(
                x => selector(x), orderer: orderer);
        }

        /// <summary>
        /// Initializes and updates view models off of a select function that
        /// gives the index of the item it's converting as well. Also supplies a
        /// remove functionaility to remove an element from the base collection.
        /// </summary>
        /// <typeparam name="T">The base model.</typeparam>
        /// <typeparam name="TViewModel">The view model that <c>T</c> should
        /// transform into.</typeparam>
        /// <param name="collectionVM">The view model backed by a collection of
        /// view models.</param>
        /// <param name="baseCollection">The collection that the view model is
        /// subscribed to.</param>
        /// <param name="selector">Function to transfor <c>T</c> to
        /// <c>TViewModel</c></param>
        /// <param name="removeAction">The action that removes a
        /// <c>TViewModel</c> from it's view models. Typically the object is
        /// found in the collection and it calls the remove function for that
        /// object. This is common for interface ICustomModList classes.</param>
        /// <param name="orderer">The function responsible for ordering view
        /// models</param>
        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasRemovableViewModels<TViewModel> collectionVM,
            IList<T> baseCollection,
            Func<T, int, TViewModel> selector,
            Action<TViewModel> removeAction,
            Func<TViewModel, TViewModel, int> orderer = null)
            where TViewModel : IRemovableViewModel
        {
            // The index passed to selector is looked up with IndexOf on each conversion. For
            // duplicate items it is the first match, and it is not updated when earlier items
            // move.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(
                x => selector(x, baseCollection.IndexOf(x)), orderer: orderer);

            // Note: Because dictionaries are immutable the first time the
            // dictionary-backed collection is subscribed too it will be created.
            // However, if ViewModelRemoved is subscribed to then that
            // "destroys" the lightweight subscription to the collection from
            // the Dictioanary.
            ViewModelRemoved(collectionVM).Subscribe(
                x => removeAction(x));

            // This line ensures that the changed event gets fired.
            collectionVM.ViewModels.Reset();
        }

        /// <summary>
        /// Initializes and updates view models off of a select function that
        /// gives the index of the item it's converting as well. Also supplies a
        /// remove functionaility to remove an element from the base collection.
        /// </summary>
        /// <typeparam name="T">The base model.</typeparam>
        /// <typeparam name="TViewModel">The view model that <c>T</c> should
        /// transform into.</typeparam>
        /// <param name="collectionVM">The view model backed by a collection of
        /// view models.</param>
        /// <param name="baseCollection">The collection that the view model is
        /// subscribed to.</param>
        /// <param name="selector">Function to transfor <c>T</c> to
        /// <c>TViewModel</c></param>
        /// <param name="removeAction">The action that removes a
        /// <c>TViewModel</c> from it's view models. Typically the object is
        /// found in the collection and it calls the remove function for that
        /// object. This is common for interface ICustomModList classes.</param>
        /// <param name="orderer">The function responsible for ordering view
        /// models</param>
        public static void InitializeViewModelCollection<T, TViewModel>(
            this IHasRemovableViewModels<TViewModel> collectionVM,
            IEnumerable<T> baseCollection,
            Func<T, TViewModel> selector,
            Action<TViewModel> removeAction,
            Func<TViewModel, TViewModel, int> orderer = null)
            where TViewModel : IRemovableViewModel
        {
            // The same wiring as above, for an enumerable source whose selector takes no index.
            collectionVM.ViewModels = baseCollection.CreateDerivedCollection(
                x => selector(x), orderer: orderer);

            // Note: Because dictionaries are immutable the first time the
            // dictionary-backed collection is subscribed too it will be created.
            // However, if ViewModelRemoved is subscribed to then that
            // "destroys" the lightweight subscription to the collection from
            // the Dictioanary.
            ViewModelRemoved(collectionVM).Subscribe(
                x => removeAction(x));

            // This line ensures that the changed event gets fired.
            collectionVM.ViewModels.Reset();
        }


        /// <summary>
        /// Factory that generates a subject when a view model has been removed.
        /// Works on the <see cref="IRemovableViewModel.Remove"/> command.
        /// </summary>
        /// <typeparam name="TViewModel">The view model to listen to.</typeparam>
        /// <param name="collectionVM">View model that holds other view
        /// models.</param>
        /// <returns>Subject when a view model is removed.</returns>
        public static IObservable<TViewModel> ViewModelRemoved
            <TViewModel>(this IHasRemovableViewModels<TViewModel> collectionVM)
            where TViewModel : IRemovableViewModel
        {
            // Subscribe to the removed command of any view model that is
            // created or removed. Take each removed command and transform it
            // into an event that yields the TViewModel that it stemmed from.
            return collectionVM.ViewModels.Changed
                .Select(_ => WhenAnyRemoved(collectionVM))
                .Switch();
        }

        /// <summary>
        /// Creates a single subject that notifies when an view model's remove
        /// command has been executed.
        /// </summary>
        private static IObservable<TViewModel> WhenAnyRemoved
            <TViewModel>(IHasRemovableViewModels<TViewModel> collectionVM)
            where TViewModel : IRemovableViewModel
        {
            // Each Remove command's output is mapped to the view model that owns it, so
            // subscribers learn which one was removed.
            return collectionVM.ViewModels
                .Select(x => x.Remove.Select(__ => x))
                .Merge();
        }

        /// <summary>
        /// Factory that generates a subject when a view model has been commanded.
        /// </summary>
        /// <typeparam name="TViewModel">The view model to listen to.</typeparam>
        /// <param name="collectionVM">View model that holds other view
        /// models.</param>
        /// <param name="commandProperty">The function to select the property
        /// that contains a reactive comand</param>
        /// <returns>Subject if a view model command has been executed.</returns>
        public static IObservable<TViewModel> ViewModelCommanded
            <TViewModel>(this IHasViewModels<TViewModel> collectionVM,
            Func<TViewModel, ReactiveCommand<Unit, Unit>> commandProperty)
        {
            // Subscribe to the commanded event of any view model that is
            // created or removed. Take each commanded event and transform it
            // into an event that yields the TViewModel that it stemmed from
            return collectionVM.ViewModels.Changed
                .Select(_ => WhenAnyCommand(collectionVM, commandProperty))
                .Switch();
        }

        /// <summary>
        /// The same pattern applied directly to a reactive list; nothing is reported until the list
        /// first raises Changed.
        /// </summary>
        public static IObservable<TViewModel> ViewModelCommanded
            <TViewModel>(
            this IReadOnlyReactiveList<TViewModel> viewModels,
            Func<TViewModel, ReactiveCommand<Unit, Unit>> commandProperty)
        {
            // Switch keeps only the command streams of the latest snapshot of the list.
            return viewModels.Changed
                .Select(_ =>
                    viewModels
                        .Select(vm =>
                            commandProperty(vm).Select(__ => vm))
                        .Merge())
                .Switch();
        }

        /// <summary>
        /// Creates a single subject that notifies when an view model's command
        /// has been executed.
        /// </summary>
        private static IObservable<TViewModel> WhenAnyCommand
            <TViewModel>(IHasViewModels<TViewModel> collectionVM,
            Func<TViewModel, ReactiveCommand<Unit, Unit>> commandProperty)
        {
            // commandProperty is called once per view model on every rebuild, so it must not
            // return null.
            return collectionVM.ViewModels
                .Select(x => commandProperty(x).Select(_ => x))
                .Merge();
        }
    }
}
