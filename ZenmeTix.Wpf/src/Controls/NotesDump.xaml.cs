/*
 * Displays a notes panel for one object: a header whose text and colors come from the view model,
 * and a list of item view models taken from the view model. All bindings are made inside
 * WhenActivated and handed to d, so they are disposed when the view deactivates and are rebuilt on
 * the next activation. Header colors come from optional resolver functions set as dependency
 * properties, and fall back to white on black.
 */
using System;
using ReactiveUI;
using System.Windows;
using System.Reactive;
using System.Linq;
using System.Windows.Media;
using System.Reactive.Linq;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for NotesDump
    /// </summary>
    public partial class NotesDump : IViewFor<NotesDumpViewModel>
    {
        /// <summary>
        /// Registered without a default value, so the resolver is null until a caller sets it, and
        /// until then the white default applies.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundBrushResolverProperty
            = DependencyProperty.Register(nameof(HeaderBackgroundBrushResolver),
                                          typeof(Func<IHasNotes, Brush>),
                                          typeof(NotesDump), new PropertyMetadata());
        public Func<IHasNotes, Brush> HeaderBackgroundBrushResolver { get => (Func<IHasNotes, Brush>)GetValue(HeaderBackgroundBrushResolverProperty); set => SetValue(HeaderBackgroundBrushResolverProperty, value); }
        /// <summary>
        /// Creates a new brush on each call and ignores its argument.
        /// </summary>
        readonly Func<IHasNotes, Brush> defaultHeaderBackgroundBrushResolver = _ => new SolidColorBrush(Colors.White);

        public static readonly DependencyProperty HeaderForegroundBrushResolverProperty
            = DependencyProperty.Register(nameof(HeaderForegroundBrushResolver),
                                          typeof(Func<IHasNotes, Brush>),
                                          typeof(NotesDump), new PropertyMetadata());
        public Func<IHasNotes, Brush> HeaderForegroundBrushResolver { get => (Func<IHasNotes, Brush>)GetValue(HeaderForegroundBrushResolverProperty); set => SetValue(HeaderForegroundBrushResolverProperty, value); }
        readonly Func<IHasNotes, Brush> defaultHeaderForegroundBrushResolver = _ => new SolidColorBrush(Colors.Black);

        public static readonly DependencyProperty NotesHaverProperty
            = DependencyProperty.Register(nameof(NotesHaver),
                                          typeof(IHasNotes),
                                          typeof(NotesDump), new PropertyMetadata());
        public IHasNotes NotesHaver { get => (IHasNotes)GetValue(NotesHaverProperty); set => SetValue(NotesHaverProperty, value); }

        public static readonly DependencyProperty SegmentNameProperty
            = DependencyProperty.Register(nameof(SegmentName),
                                          typeof(string),
                                          typeof(NotesDump), new PropertyMetadata("SegmentName"));
        public string SegmentName { get => (string)GetValue(SegmentNameProperty); set => SetValue(SegmentNameProperty, value); }

        public static readonly DependencyProperty ViewModelProperty
            = DependencyProperty.Register(nameof(ViewModel),
                                          typeof(NotesDumpViewModel),
                                          typeof(NotesDump), new PropertyMetadata());
        public NotesDumpViewModel ViewModel { get => (NotesDumpViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        /// <summary>
        /// Non-generic IViewFor access used by ReactiveUI; a value of any other type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NotesDumpViewModel)value; }

        public NotesDump()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Mirrors the view model into DataContext so XAML bindings inside the control see
                // the same object.
                d(this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.ItemVms, v => v.Items.ItemsSource));
                d(this.OneWayBind(ViewModel, vm => vm.EntityName, v => v.HeaderTextBlock.Text));

                // Bind the colors of the header
                d(this.WhenAnyValue(x => x.HeaderBackgroundBrushResolver, x => x.ViewModel.NotesHaver)
                    .Select(x => x.Item1?.Invoke(x.Item2) ?? defaultHeaderBackgroundBrushResolver(x.Item2))
                    .BindTo(this, x => x.HeaderColorZone.Background));

                // Re-evaluates whenever the resolver or the view model's NotesHaver changes; the
                // ?? covers both a null resolver and a resolver that returns null. Example: with
                // no foreground resolver set, Item1 is null, Invoke is skipped, and the result is
                // the default black brush.
                d(this.WhenAnyValue(x => x.HeaderForegroundBrushResolver, x => x.ViewModel.NotesHaver)
                    .Select(x => x.Item1?.Invoke(x.Item2) ?? defaultHeaderForegroundBrushResolver(x.Item2))
                    .BindTo(this, x => x.HeaderColorZone.Foreground));
            });
        }
    }
}
