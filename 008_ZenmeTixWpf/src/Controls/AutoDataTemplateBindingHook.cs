using System;
using System.Collections.Generic;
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
    /// When a view model collection is bound to an ItemsControl's ItemsSource, the control has no
    /// item template of its own and a view is registered for the item type, each item is shown
    /// through a <see cref="ViewModelViewHost"/>, so that view draws it. Other items keep the
    /// control's own presentation.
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
                && string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
                && hasRegisteredItemView(getCurrentViewModelProperties?.Invoke()?.LastOrDefault()))
            {
                var host = new FrameworkElementFactory(typeof(ViewModelViewHost));
                host.SetBinding(ViewModelViewHost.ViewModelProperty, new Binding());
                itemsControl.ItemTemplate = new DataTemplate { VisualTree = host };
            }

            // The hook only prepares the control; it never stops the binding.
            return true;
        }

        /// <summary>
        /// The item type comes from the bound collection, or from the view model property's declared
        /// type while the collection is not there yet.
        /// </summary>
        private static bool hasRegisteredItemView(IObservedChange<object, object> viewModelProperty)
        {
            var itemsType = viewModelProperty?.Value?.GetType() ?? viewModelProperty?.Expression?.Type;
            var itemType = itemsType?.GetInterfaces()
                                 .Append(itemsType)
                                 .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                                 .Select(x => x.GetGenericArguments()[0])
                                 .FirstOrDefault();
            return itemType != null
                   && Locator.Current.GetService(typeof(IViewFor<>).MakeGenericType(itemType)) != null;
        }
    }
}
