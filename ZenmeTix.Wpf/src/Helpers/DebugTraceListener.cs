/*
 * Routes WPF data-binding errors both to the console and to a listener that breaks into the
 * debugger on each reported line. Write output is discarded, while WriteLine triggers the break.
 */
namespace ZenmeTix.Wpf.Helpers
{
	using System.Diagnostics;
	
	public class DebugTraceListener : TraceListener
	{
		public static void AddListener()
		{
			PresentationTraceSources.Refresh();
			PresentationTraceSources.DataBindingSource.Listeners.Add(new ConsoleTraceListener());
			PresentationTraceSources.DataBindingSource.Listeners.Add(new DebugTraceListener());
			// The Error level limits this source to binding failures and skips warnings and
			// informational traces.
			PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
		}
		
		public override void Write(string message)
		{
		}
		
		public override void WriteLine(string message)
		{
			Debugger.Break();
		}
	}
}
