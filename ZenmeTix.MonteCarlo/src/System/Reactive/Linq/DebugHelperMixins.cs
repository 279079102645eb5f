/*
 * Debug tracing for Rx pipelines. Echo1 to Echo4 attach a Do side effect that formats each element
 * with message and writes it through DebugHelper. Each DebugHelper method is Conditional on its
 * own DEBUG_PIPELINEn symbol. Unless that symbol is defined where the call is built, the call and
 * its message(x) argument are skipped, and elements pass through untouched.
 */
using System;
using System.Diagnostics;

namespace System.Reactive.Linq
{
	internal static class ObservableDebugMixins
	{
		public static IObservable<T> Echo1<T>(this IObservable<T> observable,
			Func<T, string> message) 
			=> observable.Do(x => { DebugHelper.Echo1(message(x)); });
		public static IObservable<T> Echo2<T>(this IObservable<T> observable,
			Func<T, string> message) 
			=> observable.Do(x => { DebugHelper.Echo2(message(x)); });
		public static IObservable<T> Echo3<T>(this IObservable<T> observable,
			Func<T, string> message) 
			=> observable.Do(x => { DebugHelper.Echo3(message(x)); });
		public static IObservable<T> Echo4<T>(this IObservable<T> observable,
			Func<T, string> message) 
			=> observable.Do(x => { DebugHelper.Echo4(message(x)); });
	}
}
namespace System.Diagnostics
{
	internal static class DebugHelper
	{
		/// <summary>
		/// Calls to this method are kept only in builds that define DEBUG_PIPELINE1; Echo2 to Echo4
		/// follow the same scheme with their own symbols.
		/// </summary>
		[Conditional("DEBUG_PIPELINE1")]
		public static void Echo1(object obj) { Debug.WriteLine(obj); }
		
		[Conditional("DEBUG_PIPELINE2")]
		public static void Echo2(object obj) { Debug.WriteLine(obj); }

		[Conditional("DEBUG_PIPELINE3")]
		public static void Echo3(object obj) { Debug.WriteLine(obj); }

		[Conditional("DEBUG_PIPELINE4")]
		public static void Echo4(object obj) { Debug.WriteLine(obj); }
	}
}
