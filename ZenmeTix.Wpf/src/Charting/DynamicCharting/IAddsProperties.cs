/*
 * Declares four AddProperty overloads that register a chart property under a display string. Each
 * overload takes an expression that picks a tracked value off the portfolio, and a resolver
 * expression that turns that value into a double. The overloads differ only in whether the
 * resolver also receives a book, a product, or both. An optional unit mutator and a
 * default-selected flag come last; they default to null and false when omitted.
 */
using System;
using System.Linq.Expressions;

namespace ZenmeTix.Wpf.Charting.DynamicCharting
{
    /// <summary>
    /// Both type parameters must be reference types, implementing IPortfolio and IBook
    /// respectively.
    /// </summary>
    public interface IAddsProperties<TPortfolio, TBook>
        where TPortfolio : class, IPortfolio
        where TBook : class, IBook
    {
        void AddProperty<TTracked>(
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,         
            Expression<Func<TTracked, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        );

        void AddProperty<TTracked>(
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,         
            Expression<Func<TTracked, TBook, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        );

        void AddProperty<TTracked>(
            string displayString, 
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,         
            Expression<Func<TTracked, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        );

        void AddProperty<TTracked>(
            string displayString,
            Expression<Func<TPortfolio, TTracked>> trackedPropertyExpression,
            // ReSharper disable once TooManyArguments
            Expression<Func<TTracked, TBook, Product, double>> propertyResolverFunc,
            Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null,
            bool isSelectedByDefault = false
        );
    }
}
