/*
 * Turns a value-resolving lambda of one of eight shapes (the tracked value alone, or with a book,
 * a product or both, returning double or float) into one Func<TTracked, TBook, Product, double>
 * expression. IsBookBased and IsProductBased record which extra inputs the caller's lambda
 * declared. Every public constructor converts its resolver where needed and passes it to the
 * private constructor. CompileValueFetcher then substitutes a chosen book and product into that
 * expression, rewrites it and compiles a one-argument delegate into ValueFetcher. Callers use that
 * delegate until the next compile replaces it; TrackedPropertyExpression is stored and exposed
 * alongside.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using ZenmeTix.Helpers;

namespace ZenmeTix.Wpf.Controls
{
    public class DynamicPropertyResolver<TBaseObject, TTracked, TBook>
        : IDynamicPropertyResolver
          where TBook : class, IBook
    {
        /// <summary>
        /// This resolver is already in the target shape, so it is stored unchanged and both flags
        /// are set.
        /// </summary>
        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked, TBook, Product, double>>            resolver)
            : this(trackedPropertyExpression, resolver, isBookBased: true, isProductBased: true) {}

        /// <summary>
        /// The float forms go through a convertExpression overload that wraps the body in a
        /// conversion to double. In each constructor the flags match the parameters the caller's
        /// lambda takes.
        /// </summary>
        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked, TBook, Product, float>>            resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: true, isProductBased: true) {}


        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked,                   double>>              resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: false, isProductBased: false) {}

        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked,                   float>>              resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: false, isProductBased: false) {}

        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked, TBook,            double>>              resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: true,  isProductBased: false) {}

        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked, TBook,            float>>              resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: true,  isProductBased: false) {}

        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked,                   Product, double>>     resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: false, isProductBased: true) {}

        public DynamicPropertyResolver(
            Expression<Func<TBaseObject,       TTracked>>                        trackedPropertyExpression,
            Expression<Func<TTracked,                   Product, float>>     resolver)
            : this(trackedPropertyExpression, convertExpression(resolver), isBookBased: false, isProductBased: true) {}

        /// <summary>
        /// Every public constructor ends here. isBookBased is true exactly when the caller's lambda
        /// took a TBook, and isProductBased exactly when it took a Product.
        /// </summary>
        private DynamicPropertyResolver(
            Expression<Func<TBaseObject, TTracked>> trackedPropertyExpression,
            Expression<Func<TTracked, TBook, Product, double>> resolver,
            bool isBookBased, bool isProductBased)
        {
            this.TrackedPropertyExpression = trackedPropertyExpression;
            this.ResolverExpression        = resolver;
            this.IsProductBased            = isProductBased;
            this.IsBookBased               = isBookBased;
        }

        public Expression<Func<TBaseObject, TTracked>> TrackedPropertyExpression { get; }
        Expression IDynamicPropertyResolver.TrackedPropertyExpression => TrackedPropertyExpression;

        /// <summary>
        /// Adds TBook and Product parameters that the body never references, so a body that reads
        /// only the tracked value fits the four-argument shape.
        /// </summary>
        private static Expression<Func<TTracked,              TBook, Product,  double>>
            convertExpression(
                Expression<Func<TTracked,              double>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            // Both inserts go to index 1, so the later one ends up first: [tracked] becomes
            // [tracked, product] and then [tracked, book, product], which matches the Func
            // parameter order.
            parameters.Insert(index: 1, item: Expression.Parameter(type: typeof(Product), name: "<%product%>"));
            parameters.Insert(index: 1, item: Expression.Parameter(type:          typeof(TBook), name: "<%book%>"));
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(
                nonProductExpression.Body, parameters);
        }

        private static Expression<Func<TTracked,              TBook, Product,  double>>
            convertExpression(
                Expression<Func<TTracked,              float>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            parameters.Insert(index: 1, item: Expression.Parameter(type: typeof(Product), name: "<%product%>"));
            parameters.Insert(index: 1, item: Expression.Parameter(type:          typeof(TBook), name: "<%book%>"));
            // The float-typed lambda is built over the padded parameters first. The returned
            // lambda reuses its body inside Expression.Convert, so the result type becomes double
            // as the Func<..., double> signature requires.
            var lambda = Expression.Lambda<Func<TTracked, TBook, Product, float>>(nonProductExpression.Body, parameters);
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(Expression.Convert(lambda.Body, typeof(double)), parameters);
        }

        private static Expression<Func<TTracked,              TBook, Product,  double>>
            convertExpression(
                Expression<Func<TTracked, TBook,             double>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            // The caller's lambda already has tracked at position 0 and book at position 1, so the
            // product parameter is appended at the end.
            parameters.Add(Expression.Parameter(type: typeof(Product)));
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(nonProductExpression.Body, parameters);
        }

        private static Expression<Func<TTracked,              TBook, Product,  double>>
            convertExpression(
                Expression<Func<TTracked, TBook,             float>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            parameters.Add(Expression.Parameter(type: typeof(Product)));
            var lambda = Expression.Lambda<Func<TTracked, TBook, Product, float>>(nonProductExpression.Body, parameters);
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(Expression.Convert(lambda.Body, typeof(double)), parameters);
        }

        private static Expression<Func<TTracked,TBook,Product,double>>
            convertExpression(
                Expression<Func<TTracked,      Product, double>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            // Here the product already sits at index 1, so inserting the book there shifts it to
            // index 2: [tracked, product] becomes [tracked, book, product].
            parameters.Insert(index: 1, item: Expression.Parameter(type: typeof(TBook)));
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(nonProductExpression.Body, parameters);
        }

        private static Expression<Func<TTracked,TBook,Product,double>>
            convertExpression(Expression<Func<TTracked,Product,float>> nonProductExpression)
        {
            var parameters = nonProductExpression.Parameters.ToList();
            parameters.Insert(index: 1, item: Expression.Parameter(type: typeof(TBook)));
            var lambda = Expression.Lambda<Func<TTracked, TBook, Product, float>>(nonProductExpression.Body, parameters);
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(Expression.Convert(lambda.Body, typeof(double)), parameters);
        }

        private static Expression<Func<TTracked,TBook,Product,double>>
            convertExpression(Expression<Func<TTracked,TBook,Product,float>> nonProductExpression)
        {
            // The parameters are already in the target order, so only the float result needs
            // converting.
            var lambda = Expression.Lambda<Func<TTracked, TBook, Product, float>>(nonProductExpression.Body, nonProductExpression.Parameters);
            return Expression.Lambda<Func<TTracked, TBook, Product, double>>(Expression.Convert(lambda.Body, typeof(double)), nonProductExpression.Parameters);
        }

        public Expression<Func<TTracked, TBook, Product,  double>> ResolverExpression { get; }
        /// <summary>
        /// Text of the normalized expression, so it includes any padding parameters added by
        /// convertExpression.
        /// </summary>
        public string ResolverExpressionString => ResolverExpression.ToString();
        /// <summary>
        /// Null until CompileValueFetcher has run at least once; each run replaces it.
        /// </summary>
        public Func<TTracked,                    double>           ValueFetcher       { get; private set; }
        /// <summary>
        /// The wrapper reads the ValueFetcher property on every call, so a later
        /// CompileValueFetcher takes effect for wrappers obtained earlier. An argument that is not
        /// a TTracked fails the cast.
        /// </summary>
        Func<object, double> IDynamicPropertyResolver.ValueFetcher  => o => ValueFetcher((TTracked) o);

        /// <summary>
        /// The book is substituted first, then the product. Book substitution is skipped when book
        /// is null, and product substitution when product has no value. Reflection.Rewrite runs on
        /// the result in every case, even when nothing was substituted.
        /// </summary>
        private Expression replaceBookAndProductIndexes(
            Expression<Func<TTracked, TBook, Product, double>> originalExpr, TBook book, Product? product)
        {
            var resultExpression = (Expression) originalExpr;
            if (book != null)
            {
                var bookSubber  = new ExpressionIndexSubber<TBook>   (book);
                resultExpression = bookSubber.Visit(resultExpression);
            }

            if (product.HasValue)
            {
                var prodSubber = new ExpressionIndexSubber<Product>(product.Value);
                resultExpression = prodSubber.Visit(resultExpression);
            }
            resultExpression = Reflection.Rewrite(resultExpression);

            return resultExpression;
        }

        public void CompileValueFetcher(TBook book = null, Product? product = null)
        {
            Ensure.ArgumentNotNull(ResolverExpression, nameof(ResolverExpression));
            
            var subbedExpr  = replaceBookAndProductIndexes(
                ResolverExpression, book, product);
            // The compiled delegate takes only the tracked parameter, the first one in the
            // normalized expression. Book and product are fixed at compile time by the
            // substitution above, so fetching for another book or product means compiling again.
            var origin      = ResolverExpression.Parameters[0];
            Expression<Func<TTracked, double>> lambda;
            // A float-typed result is converted to double so the lambda matches Func<TTracked,
            // double>.
            if (subbedExpr.Type == typeof(float)) 
                lambda   = Expression.Lambda<Func<TTracked, double>>(Expression.Convert(subbedExpr, typeof(double)), origin);
            else 
                lambda   = Expression.Lambda<Func<TTracked, double>>(subbedExpr, origin);
            this.ValueFetcher = lambda.Compile();
        }

        public void CompileValueFetcher(IBook book, Product? product)
        {
            // A book that is not a TBook becomes null through the as cast, so its substitution is
            // skipped instead of failing.
            CompileValueFetcher(book as TBook, product);
        }

        public bool IsProductBased { get; }
        public bool IsBookBased    { get; }
    }
}
