/*
 * Copies a book by calling Copy() on the source, then applies an optional new name, a new
 * portfolio and a fresh Guid before casting back to the caller's type. A null override or false
 * leaves that part as Copy produced it.
 */
using System.Linq.Expressions;
namespace ZenmeTix
{
    public static class BookExt
    {
        public static T Copy<T>(this T source, string nameOverride = null, IPortfolio portfolioOverride = null, bool shouldRegenerateGuid = false) where T : IBook
        {
            IBook copy = source.Copy();
            if (nameOverride != null)
            {
                copy.Name = nameOverride;
            }
            if (portfolioOverride != null)
            {
                copy.SetPortfolio(portfolioOverride);
            }

            if (shouldRegenerateGuid)
            {
                copy.RegenerateGuid();
            }

            return (T)copy;
        }
    }
}
