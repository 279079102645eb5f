/*
 * Tree-walking helpers for WPF. Parent searches climb the logical or visual tree until an object
 * of the requested type is reached. Child searches enumerate all descendants of that type lazily,
 * depth first, parents before their children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenmeTix.Wpf
{
	public static class DependencyObjectExtensions
	{
		public static T GetLogicalParent<T>(this DependencyObject child) where T : DependencyObject
		{
			// The start object counts, so an object that is already a T is returned as is. The
			// result is null when the root is reached without a match.
			while (child != null && !(child is T))
			{
				child = LogicalTreeHelper.GetParent(child);
			}
			return child as T;
		}

		public static IEnumerable<T> GetLogicalChildren<T>(this DependencyObject depObj)
			where T : DependencyObject
		{
			if (depObj != null)
			{
				foreach (object child in LogicalTreeHelper.GetChildren(depObj))
				{
					if (child is T)
					{
						yield return (T)child;
					}

					// Logical children can be plain content such as strings; the cast then gives
					// null and the recursive call yields nothing.
					foreach (T childOfChild in GetLogicalChildren<T>(child as DependencyObject))
					{
						yield return childOfChild;
					}
				}
			}
		}

		public static T GetVisualParent<T>(this DependencyObject child) where T : Visual
		{
			while (child != null && !(child is T))
			{
				child = VisualTreeHelper.GetParent(child);
			}

			return child as T;
		}

		public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
					{
						yield return (T)child;
					}

					// Recurses into every child, matching or not, so matches nested under other
					// matches are found too.
					foreach (T childOfChild in GetVisualChildren<T>(child))
					{
						yield return childOfChild;
					}
				}
			}
		}
	}
}
