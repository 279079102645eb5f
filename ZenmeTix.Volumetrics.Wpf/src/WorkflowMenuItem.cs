/*
 * Describes one workflow menu entry: its title, type, enabled flag, an optional button action, and
 * content that can be built on demand from a factory. A derived Visibility value hides the entry
 * when it is a screen-type item with both content and a content factory set. Outside observables
 * can change an item through RegisterMutator, and equality rests on a per-instance GUID rather
 * than on any displayed property.
 */
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public class WorkflowMenuItem : ReactiveObject, IEquatable<WorkflowMenuItem>
    {
        /// <summary>
        /// Generated once per instance and never reassigned, so it gives each item its own identity
        /// for Equals and GetHashCode.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        public WorkflowMenuItem()
        {
            Title = "Change me";
            Content = null;
            Type = WorkflowMenuItemType.Screen;
            IsEnabled = true;

            // Content counts as set when it is non-null; a Screen item with content and a factory
            // yields Collapsed, while a SpecialScreen item whose content is still null stays
            // Visible.
            this.WhenAnyValue(
                        x => x.Type,
                        x => x.Content,
                        x => x.ContentFactory,
                        (type, content, action) =>
                            (type == WorkflowMenuItemType.Screen || type == WorkflowMenuItemType.SpecialScreen) && content is Object && action != null)
                        .Select(x => x ? Visibility.Collapsed : Visibility.Visible)
                    .ToProperty(this, m => m.Visibility, out _Visibility);
        }

        private readonly ObservableAsPropertyHelper<Visibility> _Visibility;
        public Visibility Visibility
        {
            get { return _Visibility.Value; }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { this.RaiseAndSetIfChanged(ref _Title, value); }
        }

        private object _Content;
        public object Content
        {
            get { return _Content; }
            set { this.RaiseAndSetIfChanged(ref _Content, value); }
        }

        public Func<object> ContentFactory { get; set; }

        private WorkflowMenuItemType _Type;
        public WorkflowMenuItemType Type
        {
            get { return _Type; }
            set { this.RaiseAndSetIfChanged(ref _Type, value); }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _IsEnabled, value); }
        }

        public Action ButtonAction { get; set; }

        /// <summary>
        /// Each call replaces Content with a fresh factory result, which also re-evaluates
        /// Visibility; a null ContentFactory makes the invocation throw NullReferenceException.
        /// </summary>
        public void BuildContent()
        {
            Content = ContentFactory();
        }

        /// <summary>
        /// Every value from signal calls mutator with that value and this item; disposing the
        /// returned handle ends the subscription.
        /// </summary>
        public IDisposable RegisterMutator<T>(IObservable<T> signal, Action<T, WorkflowMenuItem> mutator)
        {
            Ensure.ArgumentNotNull(mutator, "mutator");
            Ensure.ArgumentNotNull(signal, "signal");

            return signal
                .Subscribe(x => mutator(x, this));
        }

        /// <summary>
        /// Two items are equal only when they share the same guid, which in practice means the same
        /// instance, even if their titles and types match.
        /// </summary>
        public bool Equals(WorkflowMenuItem other)
        {
            if (ReferenceEquals(other, null))
                return false;
            return Object.Equals(other.guid, this.guid);
        }
        public override bool Equals(object obj) => Equals(obj as WorkflowMenuItem);

        /// <summary>
        /// Hashes only the guid, so the hash agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = HashCodeHelper.Initialize();
            hashCode = hashCode.Hash(this.guid);
            return hashCode.Value;
        }

        public static bool operator ==(WorkflowMenuItem lhs, WorkflowMenuItem rhs)
        {
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return Object.Equals(lhs, rhs); // true if both null, false if one is null

            return lhs.Equals(rhs);
        }

        public static bool operator !=(WorkflowMenuItem lhs, WorkflowMenuItem rhs)
        {
            return !(lhs == rhs);
        }
    }
}
