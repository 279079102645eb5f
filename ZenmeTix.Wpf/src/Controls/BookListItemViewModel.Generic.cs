/*
 * Wraps one book as a list entry with reactive commands to remove, copy, edit and reorder it
 * within its collection, and to compute its share of the total scenario weighting. Remove and copy
 * pass the book to confirmation handlers, then change the collection on the main thread and call
 * the optional post-action callbacks. Reordering looks up the book's current index each time it
 * runs.
 */
using ZenmeTix.MonteCarlo;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// View models for items which will represent an IBook on the IBookListViewModel
    /// </summary>
    /// <typeparam name="T">Some type that implements IBook</typeparam>
    public class BookListItemViewModel<T> : BookListItemViewModel where T : IBook
    {
        readonly IBookCollection<T> _bookCollection;

        /// <summary>
        /// Create a new <see cref="BookListItemViewModel{T}"/>
        /// </summary>
        /// <param name="book">The item which will be represented in the UI</param>
        /// <param name="bookCollection">The collection that this view model is in</param>
        public BookListItemViewModel(T book, IBookCollection<T> bookCollection)
        {
            this.Item = book;
            // A null book is replaced by an IBook resolved from the app container, while a null
            // collection is rejected below.
            if (this.Item is null)
            {
                this.Item = ZenmeTixApp.Current.Container.Resolve<IBook>();
            }

            ZenmeTix.Helpers.Ensure.ArgumentNotNull(bookCollection, nameof(bookCollection));
            this._bookCollection = bookCollection;

            this.Remove = ReactiveCommand.Create(() =>
            {
                // Only a non-null confirmation result is removed: the book is deactivated before
                // it leaves the collection, and then it is passed to the callback. The command
                // returns without waiting for this chain.
                Observable.Where(ConfirmRemoval.Handle(this.Item), b => b != null)
                                 .ObserveOn(RxApp.MainThreadScheduler)
                                 .Do(b => b.IsActive = false)
                                 .Do(b => (this._bookCollection).Remove((T)b))
                                 .Do(b => this.PostRemovalAction?.Invoke(b))
                                 .Subscribe();
            });

            this.Copy = ReactiveCommand.Create(() =>
            {
                ConfirmCopy.Handle(this.Item)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Do(copy =>
                    {
                        if (copy != null)
                        {
                            (this._bookCollection).Add((T)copy);
                        }
                        // This runs even when the copy is null, so the callback must accept a null
                        // copy.
                        this.PostCopyAction?.Invoke(this.Item, copy);
                    })
                    .Subscribe();
            });

            this.Edit = ReactiveCommand.Create(() =>
            {
                ConfirmEdit.Handle(this.Item).Subscribe();
            });

            this.MoveUp = ReactiveCommand.Create(() =>
            {
                int currentItemIndex = this._bookCollection.IndexOf((T)this.Item);
                // At index 0 the book moves to its own index, which leaves the order unchanged;
                // index 3 moves to 2.
                int upIndex = (currentItemIndex > 0) ? currentItemIndex - 1 : currentItemIndex;
                this._bookCollection.Move(currentItemIndex, upIndex);
            });

            this.MoveDown = ReactiveCommand.Create(() =>
            {
                int currentItemIndex = this._bookCollection.IndexOf((T)this.Item);
                // With Count 5, index 4 is the last item and maps to itself.
                int downIndex = (currentItemIndex < this._bookCollection.Count - 1) ? currentItemIndex + 1 : currentItemIndex;
                this._bookCollection.Move(currentItemIndex, downIndex);
            });

            this.CalculateNormalizedProbability = ReactiveCommand.CreateFromObservable<double, double>(sumOfAllWeights =>
            {
                // Sums within 1e-9 of zero give 1.0 instead of being divided by; weighting 2 over
                // a sum of 8 gives 0.25.
                return MoreMath.AreEqual(sumOfAllWeights, 0.0, 1e-09) == false
                    ? Observable.Return(this.Item.ScenarioWeighting / sumOfAllWeights)
                    : Observable.Return(1.0);
            });

            // NormalizedProbability reads 1.0 until the command first runs.
            this.CalculateNormalizedProbability.ToProperty(this, x => x.NormalizedProbability, out this._NormalizedProbability, 1.0);
        }
    }
}
