/*
 * Non-generic base for a book row's view model, so views can bind without knowing the concrete
 * book type. It exposes the item, the scenario-mode state, the confirmation interactions answered
 * by the view, and commands and the normalized-probability helper that the generic subclass is
 * left to fill in.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using ZenmeTix.Extensions;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
  public abstract class BookListItemViewModel : ReactiveObject
  {
    /// <summary>
    /// Lets T be inferred from the arguments when constructing the generic subclass.
    /// </summary>
    public static BookListItemViewModel<T> Create<T>(T book, IBookCollection<T> bookCollection) where T : IBook => new BookListItemViewModel<T>(book, bookCollection);

    /// <summary>
    /// The view answers with the book to remove, or null when the user declines.
    /// </summary>
    public Interaction<IBook, IBook> ConfirmRemoval { get; } = new Interaction<IBook, IBook>();
    /// <summary>
    /// The answer is the new book produced from the input.
    /// </summary>
    public Interaction<IBook, IBook> ConfirmCopy    { get; } = new Interaction<IBook, IBook>();
    public Interaction<IBook, Unit>  ConfirmEdit    { get; } = new Interaction<IBook, Unit>();

    private IBook _Item = default!;
    public IBook Item
    {
      get => _Item;
      protected set => this.RaiseAndSetIfChanged(ref _Item, value);
    }

    /// <summary>
    /// Subclasses must assign this before NormalizedProbability is read, since it starts as null.
    /// </summary>
    protected ObservableAsPropertyHelper<double> _NormalizedProbability = default!;
    public double NormalizedProbability => _NormalizedProbability.Value;

    private bool _IsInScenarioMode;
    public bool IsInScenarioMode
    {
      get => _IsInScenarioMode;
      set => this.RaiseAndSetIfChanged(ref _IsInScenarioMode, value);
    }

    /// <summary>
    /// Starts true, so the abbreviation stays collapsed until a caller turns it on.
    /// </summary>
    private bool _HideAbbreviation = true;
    public bool HideAbbreviation
    {
      get => _HideAbbreviation;
      set => this.RaiseAndSetIfChanged(ref _HideAbbreviation, value);
    }

    /// <summary>
    /// Each command is null until a subclass assigns it.
    /// </summary>
    public ReactiveCommand<Unit, Unit>? Remove { get; protected set; }
    /// <summary>
    /// Set from the view's PostRemovalAction dependency property while the view is active.
    /// </summary>
    public Action<IBook>? PostRemovalAction    { get; set; }
    public ReactiveCommand<Unit, Unit>? Copy   { get; protected set; }
    public Action<IBook, IBook>? PostCopyAction  { get; set; }

    public ReactiveCommand<Unit, Unit>? Edit { get; protected set; }

    public ReactiveCommand<Unit, Unit>? MoveUp   { get; protected set; }
    public ReactiveCommand<Unit, Unit>? MoveDown { get; protected set; }

    public ReactiveCommand<double, double>? CalculateNormalizedProbability { get; protected set; }
  }
}
