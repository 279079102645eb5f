using System;
using System.Reactive.Subjects;

namespace ZenmeTix.Extensions
{
    public static class SubjectExtensions
    {
        /// <summary>
        /// Pushes the value only if the subject was ever created: a subject nobody asked for has
        /// no subscribers.
        /// </summary>
        public static void LazyOnNext<T>(this Lazy<ISubject<T>> subject, T value)
        {
            if (subject?.IsValueCreated == true)
                subject.Value.OnNext(value);
        }
    }
}
