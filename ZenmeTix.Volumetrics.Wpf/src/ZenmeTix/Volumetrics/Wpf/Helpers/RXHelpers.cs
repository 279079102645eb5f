/*
 * Adds an extension that maps every boolean from a source observable to its negation.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Helpers
{
    public static class RXHelpers
    {
        public static IObservable<bool> ValueIsTrue(this IObservable<bool> source)
        {
            return source.Select((bool result) => { return !result; });
        }
    }
}
