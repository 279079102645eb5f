/*
 * Code-behind for one editable book row, wiring a BookListItemViewModel to its controls while the
 * view is active. Two-way bindings carry the item's active flag, colour, name, abbreviation,
 * description and scenario weighting, and one-way bindings switch the scenario-only controls on
 * and off. The view's dependency properties supply callbacks: the post-copy and post-removal
 * actions are pushed onto the view model, and the edit and copy handlers answer the view model's
 * interactions. Every subscription and handler registered here is disposed when the view
 * deactivates, so all of it is rebuilt on the next activation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ColorPickerLib.Controls;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Wpf.Helpers;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
  public partial class BookListItemView : BookListItemViewBase
  {
    #region Properties

    public static readonly DependencyProperty ConfirmEditHandlerProperty =
      DependencyProperty.Register(nameof(ConfirmEditHandler), typeof(Action<IBook>), typeof(BookListItemView));

    public Action<IBook> ConfirmEditHandler
    {
      get => (Action<IBook>)GetValue(ConfirmEditHandlerProperty);
      set => SetValue(ConfirmEditHandlerProperty, value);
    }

    /// <summary>
    /// The default for ConfirmCopyHandler. It copies the book and gives the copy a fresh
    /// title-cased animal name. It also prefixes the description: a book named "Atlas" described as
    /// "Maps" yields the description "*copy of Atlas* Maps".
    /// </summary>
    private static IBook DefaultConfirmCopyHandler(IBook original)
    {
      var result       = original.Copy();
      result.Name        = AnimalNameGenerator.NewName().ToTitleCase();
      result.Description = $"*copy of {original.Name}* {original.Description}";
      return result;
    }

    public static readonly DependencyProperty ConfirmCopyHandlerProperty =
      DependencyProperty.Register(nameof(ConfirmCopyHandler), typeof(Func<IBook, IBook>), typeof(BookListItemView), new PropertyMetadata(new Func<IBook, IBook>(DefaultConfirmCopyHandler)));

    public Func<IBook, IBook> ConfirmCopyHandler
    {
      get => (Func<IBook, IBook>)GetValue(ConfirmCopyHandlerProperty);
      set => SetValue(ConfirmCopyHandlerProperty, value);
    }

    public static readonly DependencyProperty PostCopyActionProperty =
      DependencyProperty.Register(nameof(PostCopyAction), typeof(Action<IBook, IBook>), typeof(BookListItemView));

    public Action<IBook, IBook> PostCopyAction
    {
      get => (Action<IBook, IBook>)GetValue(PostCopyActionProperty);
      set => SetValue(PostCopyActionProperty, value);
    }

    public static readonly DependencyProperty PostRemovalActionProperty =
      DependencyProperty.Register(nameof(PostRemovalAction), typeof(Action<IBook>), typeof(BookListItemView));

    public Action<IBook> PostRemovalAction
    {
      get => (Action<IBook>)GetValue(PostRemovalActionProperty);
      set => SetValue(PostRemovalActionProperty, value);
    }

    #endregion

    public BookListItemView()
    {
      InitializeComponent();

      // Everything inside runs on each activation. It is torn down through the disposables
      // collection on deactivation, so handlers do not pile up across activations.
      this.WhenActivated(disposables =>
      {
        // Makes the view model the DataContext, so any XAML bindings resolve against it as well.
        this.WhenAnyValue(x => x.ViewModel)
            .BindTo(this, x => x.DataContext)
            .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.Item.IsActive, view => view.IsActiveToggle.IsChecked)
            .DisposeWith(disposables);

        ColorIndicator.AvailableColors = ColorHelpers.DefaultColorPickerColors;
        // Converts between the item's hex string and the picker's nullable Color. A null string
        // becomes black via "#000", and clearing the picker stores "#000".
        this.Bind(ViewModel, vm => vm.Item.ColorHex, v => v.ColorIndicator.SelectedColor, x => (Color?)ColorConverter.ConvertFromString(x ?? "#000"), x => x?.ToString() ?? "#000")
            .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.Item.Name, view => view.NameTextBox.Text)
            .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.Item.Abbreviation, view => view.Abbreviation.Text)
            .DisposeWith(disposables);

        this.Bind(ViewModel, vm => vm.Item.Description, view => view.DescriptionTextBox.Text)
            .DisposeWith(disposables);

        // The view model does not own these callbacks. The view copies each dependency property
        // value across whenever the property changes.
        this.WhenAnyValue(view => view.PostCopyAction)
            .BindTo(this, view => view.ViewModel.PostCopyAction)
            .DisposeWith(disposables);

        this.WhenAnyValue(view => view.PostRemovalAction)
            .BindTo(this, view => view.ViewModel.PostRemovalAction)
            .DisposeWith(disposables);

        // In scenario mode the name and description panel narrows to one grid column, making room
        // for the weighting input and the probability text. Otherwise it spans three columns.
        this.WhenAnyValue(x => x.ViewModel.IsInScenarioMode)
            .Subscribe(_ =>
            {
              if (ViewModel.IsInScenarioMode)
              {
                NameAndDescriptionStackPanel.SetValue(Grid.ColumnSpanProperty, 1);
              }
              else
              {
                NameAndDescriptionStackPanel.SetValue(Grid.ColumnSpanProperty, 3);
              }
            })
            .DisposeWith(disposables);

        // Hidden rather than Collapsed keeps the space reserved, so the row layout does not shift
        // when scenario mode toggles.
        this.OneWayBind(ViewModel, vm => vm.IsInScenarioMode, view => view.ScenarioWeightingInput.Visibility, x => x ? Visibility.Visible : Visibility.Hidden)
            .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.IsInScenarioMode, view => view.NormalizedProbabilityTextBlock.Visibility, x => x ? Visibility.Visible : Visibility.Hidden)
            .DisposeWith(disposables);

        // The flag means hide, so true collapses the abbreviation.
        this.OneWayBind(ViewModel, vm => vm.HideAbbreviation, view => view.Abbreviation.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible)
            .DisposeWith(disposables);


        this.BindTextInput(ViewModel, y => y.Item.ScenarioWeighting, view => view.ScenarioWeightingInput.Text)
            .DisposeWith(disposables);

        this.OneWayBind(ViewModel, vm => vm.NormalizedProbability, view => view.NormalizedProbabilityTextBlock.Text, vmToViewConverterOverride: PercentageConverter.Instance)
            .DisposeWith(disposables);

        // A removal handler is registered on each non-null view model. It asks the user to confirm
        // in a dialog.
        this.WhenAnyValue(x => x.ViewModel)
            .WhereNotNull()
            .Subscribe(viewModel =>
            {
              viewModel.ConfirmRemoval.RegisterHandler(async context =>
              {
                var result = await DialogHelpers.DisplayAlert(this,
                                                  "Confirm Irreversible Action",
                                                $"Do you really want to delete {context.Input.Name}?{Environment.NewLine}This cannot be undone.",
                                                  DialogHelpers.DialogIdentifierSearchStrategy.HighestLevel,
                                                  "Yes",
                                                  "No");
                // A dialog result of 0 outputs the book itself. Any other result outputs null,
                // which the view model receives as the interaction's answer.
                if (result == 0)
                  context.SetOutput(context.Input);
                else
                  context.SetOutput(null);
              }).DisposeWith(disposables);
            })
            .DisposeWith(disposables);

        // Registers an edit handler only once both a view model and a handler exist. Each change
        // to either value registers another handler. In ReactiveUI the most recently registered
        // handler is tried first, and it sets the output, so the latest pair answers.
        this.WhenAnyValue(x => x.ViewModel, x => x.ConfirmEditHandler, (viewModel, handler) => new {viewModel, handler})
            .Where(x => x.viewModel != null && x.handler != null)
            .Do(x => x.viewModel.ConfirmEdit.RegisterHandler(context =>
                                                             {
                                                               // Runs the supplied edit callback on the book, then
                                                               // completes the interaction with Unit.
                                                               x.handler(context.Input);
                                                               context.SetOutput(Unit.Default);
                                                               Observable.Return(Unit.Default);
                                                             }).DisposeWith(disposables))
            .Subscribe()
            .DisposeWith(disposables);

        // Same pairing as the edit handler. The handler's return value becomes the copy handed
        // back to the view model. Without a custom handler, the default copy handler applies.
        this.WhenAnyValue(x => x.ViewModel, x => x.ConfirmCopyHandler, (viewModel, handler) => new {viewModel, handler})
            .Where(x => x.viewModel != null && x.handler != null)
            .Do(x => x.viewModel.ConfirmCopy.RegisterHandler(context =>
                                                             {
                                                               context.SetOutput(x.handler(context.Input));
                                                             }).DisposeWith(disposables))
            .Subscribe()
            .DisposeWith(disposables);
      });
    }
  }
}
