/*
 * Declares a resolver that reports whether it needs a book or product, compiles a value fetcher
 * for them, and exposes its tracked expression.
 */
using System;
using System.Linq.Expressions;

namespace ZenmeTix.Wpf.Controls
{
    public interface IDynamicPropertyResolver
    {
        bool IsProductBased { get; }
        bool IsBookBased { get; }
        Expression TrackedPropertyExpression { get; }
        Func<object, double> ValueFetcher { get; }
        void CompileValueFetcher(IBook book, Product? product);
        string ResolverExpressionString { get; }
    }
}
