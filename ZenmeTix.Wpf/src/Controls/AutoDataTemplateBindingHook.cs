using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;
using Splat;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// When a view model collection is bound to an ItemsControl's ItemsSource and the control has no
    /// item template of its own, each item whose runtime type has a registered view is shown, when
    /// it is shown, through a <see cref="ViewModelViewHost"/>, so that view draws it. Other items
    /// keep the control's own presentation.
    /// </summary>
    public class AutoDataTemplateBindingHook : IPropertyBindingHook
    {
        public bool ExecuteHook(object source, object target,
                                Func<IObservedChange<object, object>[]> getCurrentViewModelProperties,
                                Func<IObservedChange<object, object>[]> getCurrentViewProperties,
                                BindingDirection direction)
        {
            var viewProperty = getCurrentViewProperties()?.LastOrDefault();
            if (viewProperty?.Sender is ItemsControl itemsControl
                && viewProperty.Expression is MemberExpression member
                && member.Member.Name == nameof(ItemsControl.ItemsSource)
                && itemsControl.ItemTemplate == null
                && itemsControl.ItemTemplateSelector == null
                && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                itemsControl.ItemTemplateSelector = new RegisteredViewSelector();
            }

            // The hook only prepares the control; it never stops the binding.
            return true;
        }

        /// <summary>
        /// Picks per item: a view host for an item whose runtime type has a registered view, else
        /// null, so the control's default presentation shows it.
        /// </summary>
        private class RegisteredViewSelector : DataTemplateSelector
        {
            private readonly DataTemplate _viewHostTemplate;

            public RegisteredViewSelector()
            {
                var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
                host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding());
                _viewHostTemplate = new DataTemplate { VisualTree = host };
            }

            // IViewFor<T> takes classes only, so a value-type item has no view.
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
                => item != null && !item.GetType().IsValueType
                   && Locator.CurrentMutable.HasRegistration(typeof(IViewFor<>).MakeGenericType(item.GetType()))
                       ? _viewHostTemplate
                       : null;
        }
    }
}
