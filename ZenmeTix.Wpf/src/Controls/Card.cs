/*
 * Extends the Material Design card with bindable dependency properties for a title, subtitle,
 * namespace text, header background and foreground brushes, and a notes holder, so a template can
 * render a titled header with optional notes. Each property is a thin CLR wrapper over GetValue
 * and SetValue, which lets XAML bindings, styles and animations set them. Defaults are chosen per
 * property: Title starts as the placeholder text "change me", Namespace starts as an empty string,
 * and the brushes, SubTitle and NotesHaver start as null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenmeTix.Wpf.Controls
{
    public class Card : MaterialDesignThemes.Wpf.Card
    {
        /// <summary>
        /// The default text appears on any card whose Title is never set, which makes unset titles
        /// visible.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(Card),
            new PropertyMetadata("change me"));

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register(
            "SubTitle",
            typeof(string),
            typeof(Card),
            new PropertyMetadata(null));

        public string SubTitle
        {
            get => (string) GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so bindings that read it always receive a
        /// string.
        /// </summary>
        public static readonly DependencyProperty NamespaceProperty = DependencyProperty.Register(
            "Namespace",
            typeof(string),
            typeof(Card),
            new PropertyMetadata(string.Empty));

        public string Namespace
        {
            get => (string) GetValue(NamespaceProperty);
            set => SetValue(NamespaceProperty, value);
        }

        public static readonly DependencyProperty HeaderBackgroundBrushProperty = DependencyProperty.Register(
            "HeaderBackgroundBrush",
            typeof(Brush),
            typeof(Card),
            new PropertyMetadata(null));

        public Brush HeaderBackgroundBrush
        {
            get => (Brush) GetValue(HeaderBackgroundBrushProperty);
            set => SetValue(HeaderBackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty HeaderForegroundBrushProperty = DependencyProperty.Register(
            "HeaderForegroundBrush",
            typeof(Brush),
            typeof(Card),
            new PropertyMetadata(null));

        public Brush HeaderForegroundBrush
        {
            get => (Brush) GetValue(HeaderForegroundBrushProperty);
            set => SetValue(HeaderForegroundBrushProperty, value);
        }

        /// <summary>
        /// Registered through nameof, so the registered name follows any rename of the wrapper
        /// property.
        /// </summary>
        public static readonly DependencyProperty NotesHaverProperty = DependencyProperty.Register(
                nameof(NotesHaver),
                typeof(IHasNotes),
                typeof(Card),
                new PropertyMetadata(null));

        public IHasNotes NotesHaver
        {
            get => (IHasNotes) GetValue(NotesHaverProperty);
            set => SetValue(NotesHaverProperty, value);
        }
    }
}
