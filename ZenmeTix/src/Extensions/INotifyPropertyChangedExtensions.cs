using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace ZenmeTix.Extensions
{
    /// <summary>
    /// Property setters that notify only on a real change, and observables of property changes.
    /// </summary>
    public static class INotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Stores value in field and raises PropertyChanged for the calling property, unless the
        /// field already holds an equal value.
        /// </summary>
        public static void MutateAndNotify<T>(this INotifyPropertyChanged sender, ref T field, T value,
            Action<PropertyChangedEventArgs> raisePropertyChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            sender.NotifyPropertyChanged(raisePropertyChanged, propertyName);
        }

        /// <summary>
        /// As above, naming the property by an expression such as () => Value.
        /// </summary>
        public static void MutateAndNotify<T>(this INotifyPropertyChanged sender, ref T field, T value,
            Action<PropertyChangedEventArgs> raisePropertyChanged, Expression<Func<T>> property)
        {
            MutateAndNotify(sender, ref field, value, raisePropertyChanged, getMemberName(property.Body));
        }

        public static void NotifyPropertyChanged(this INotifyPropertyChanged sender,
            Action<PropertyChangedEventArgs> raisePropertyChanged, [CallerMemberName] string propertyName = null)
        {
            raisePropertyChanged?.Invoke(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every PropertyChanged event of the source.
        /// </summary>
        public static IObservable<EventPattern<PropertyChangedEventArgs>> Changed(this INotifyPropertyChanged source)
        {
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                handler => source.PropertyChanged += handler,
                handler => source.PropertyChanged -= handler);
        }

        /// <summary>
        /// The current value of the property, then its new value each time it is reported changed.
        /// </summary>
        public static IObservable<TProp> Changed<TSource, TProp>(this TSource source, Expression<Func<TSource, TProp>> property)
            where TSource : INotifyPropertyChanged
        {
            var name = getMemberName(property.Body);
            var getter = property.Compile();

            return Observable.Defer(() =>
                source.Changed()
                    .Where(x => string.IsNullOrEmpty(x.EventArgs.PropertyName) || x.EventArgs.PropertyName == name)
                    .Select(_ => getter(source))
                    .StartWith(getter(source)));
        }

        private static string getMemberName(Expression expression)
        {
            while (expression is UnaryExpression unary)
                expression = unary.Operand;

            if (expression is MemberExpression member)
                return member.Member.Name;

            throw new ArgumentException("The expression must name a property, e.g. x => x.Name.");
        }
    }
}
