/*
 * Static WPF helpers: a check for the designer, and typed resource lookups that return a default
 * when a key is not found.
 */
using System.ComponentModel;
using System.Windows;

namespace ZenmeTix.Wpf
{
    public static class AppHelpers
    {
        public static bool IsInDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public static T FindResourceOrDefault<T>(object resourceKey, T defaultValue)
        {
            var resource = Application.Current.TryFindResource(resourceKey);

            if (resource != null)
            {
                // A resource of another type throws InvalidCastException; only a missing key gives
                // defaultValue.
                return (T)resource;
            }

            return defaultValue;
        }

        public static T FindResourceOrDefault<T>(this FrameworkElement element, object resourceKey, T defaultValue = default(T))
        {
            // Searches from this element upward before the application resources, unlike the
            // overload above.
            var resource = element.TryFindResource(resourceKey);

            if (resource != null)
            {
                return (T)resource;
            }

            return defaultValue;
        }
    }
}
