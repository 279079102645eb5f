/*
 * Gives any book sequence access to the active-count stream: an IBookCollection returns its own
 * observable, and any other sequence returns null, so callers must check for null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

using System;
using System.Reactive.Subjects;
using System.Reactive.Disposables;

namespace ZenmeTix
{
    public static class BookCollectionExt
    {
        public static IObservable<int> ActiveItemCountChanged(this IEnumerable<IBook> maybeBookCollection)
        {
            if (maybeBookCollection is IBookCollection asBookColletion)
            {
                return asBookColletion.ActiveItemCountChanged;
            }
            return null;
        }
    }
}
