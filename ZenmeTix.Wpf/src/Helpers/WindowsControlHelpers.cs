/*
 * Makes a DatePicker's drop-down calendar open in a chosen display mode, Decade by default, by
 * reaching into the template each time the calendar opens. Disposing the returned subscription
 * stops this.
 */
namespace ZenmeTix.Wpf.Helpers
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Reactive.Concurrency;
	using System.Reactive.Linq;
	using System.Reactive.Subjects;
	using System.Reactive.Disposables;
	
	public static class WindowsControlHelpers
	{
		public static IDisposable WithCalendarMode(this DatePicker datePicker, CalendarMode mode = CalendarMode.Decade)
		{
			return datePicker.Events().CalendarOpened.Subscribe(evt =>
			{
				// If the template has no PART_Popup, or its child is not a Calendar, the calendar
				// opens unchanged.
				if (datePicker.Template.FindName("PART_Popup", datePicker) is Popup popup && popup.Child is Calendar calendar)
				{
					calendar.DisplayMode = mode;
				}
			});
		}
	}
}
