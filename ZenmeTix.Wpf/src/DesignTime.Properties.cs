/*
 * Every read of each property builds a new instance of a nested design-time type, exposed through
 * the Monte Carlo interface it implements.
 */
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf
{
    public static partial class DesignTime
    {
        public static IMonteCarloApp App => new DesignTimeApp();

        public static IMonteCarloPortfolio Portfolio => new DesignTimePortfolio();

        public static IBookCollection<DesignTimeBook> BookCollection => new DesignTimeBookCollection();

        public static IPortfolioConfig PortfolioConfig => new DesignTimePortfolioConfig();
    }
}
