using System;
using System.Collections.Generic;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Wpf
{
    /// <summary>
    /// Used to build <see cref="CorrelationViewModel"></see>s from user-defined <see cref="CorrelationDefinition"></see>s.
    /// </summary>
    public interface IReadOnlyCorrelationService : IDisposable
    {
        /// <summary>
        /// Gets the source of all possibly available <see cref="IParameterInfo"/>s.
        /// </summary>
        IReadOnlyParameterService ParameterService { get; }

        /// <summary>
        /// Gets all <see cref="CorrelationDefinition"/>s. 
        /// </summary>
        IEnumerable<CorrelationDefinition> Definitions { get;  }

        /// <summary>
        /// Gets a provider, used to calculate <see cref="CorrelationDefinition.Options"/> as needed.
        /// </summary>
        Func<ICorrelationOptions> OptionsProvider { get; }

        /// <summary>
        /// Adds an existing <see cref="ICorrelation"/> as a new <see cref="CorrelationDefinition"/>.
        /// </summary>
        /// <param name="correlation">The <see cref="ICorrelation"/> to be added.</param>
        /// <param name="portfolio">
        /// The <see cref="ICorrelation.Parameter1"/> and <see cref="ICorrelation.Parameter2"/> values of the passed
        /// <paramref name="correlation"></paramref> will only be used if 
        /// <see cref="CorrelationDefinition.UseOnlyForPortfolios"></see> is <c>true</c>, and if a portfolio is also
        /// specifically passed here.
        /// </param>
        /// <returns>The <see cref="CorrelationViewModel"></see> that represents the <see cref="ICorrelation"/> to be added.</returns>
        CorrelationViewModel Add(ICorrelation correlation, IMonteCarloPortfolio portfolio = null);

        /// <summary>
        /// Gets <see cref="CorrelationViewModel"></see> for the parameter with the specified <paramref name="codeNameOrDataPath"></paramref>.
        /// If the specified correlation does not exist, this method will throw.
        /// </summary>
        /// <param name="codeNameOrDataPath">The <see cref="ICorrelation.Parameter1"></see> or <see cref="ICorrelation.Parameter2"></see> code name or data path.</param>
        /// <param name="portfolio">
        /// If <see cref="CorrelationDefinition.UseOnlyForPortfolios"></see> is <c>true</c>, this portfolio will be
        /// used to detect correlation between same type/same code name <see cref="IParameterInfo"></see>s.
        /// </param>
        /// <returns></returns>
        CorrelationViewModel GetCorrelationViewModelFor(string codeNameOrDataPath, IMonteCarloPortfolio portfolio = null);

        /// <summary>
        /// Gets <see cref="CorrelationViewModel"></see> for the parameter with the specified code name or data path. If
        /// it does not exist in the cache, it will be created.
        /// </summary>
        /// <param name="codeName">Code name of parameter</param>
        /// <param name="dataPath">Data path of parameter</param>
        /// <param name="portfolio">
        /// If <see cref="CorrelationDefinition.UseOnlyForPortfolios"></see> is <c>true</c>, this portfolio will be
        /// used to detect correlation between same type/same code name <see cref="IParameterInfo"></see>s.
        /// </param>
        /// <returns></returns>
        CorrelationViewModel GetOrCreateCorrelationViewModelFor(string codeName, string dataPath, IMonteCarloPortfolio portfolio = null);

        /// <summary>
        /// Retrieves all <see cref="CorrelatedPairViewModel"></see>s that pair with the specified
        /// <paramref name="codeNameOrDataPath"/>.
        /// </summary>
        /// <param name="codeNameOrDataPath">The <see cref="ICorrelation.Parameter1"></see> or <see cref="ICorrelation.Parameter2"></see> code name or data path.</param>
        /// <param name="inputCardinality">
        /// Whether <paramref name="codeNameOrDataPath"/> should be considered a primary, secondary, or either input
        /// where necessary. This parameter is only considered to be significant for one-way correlation types.
        /// </param>
        /// <param name="portfolio">
        /// If <see cref="CorrelationDefinition.UseOnlyForPortfolios"></see> is <c>true</c>, this portfolio will be
        /// used to detect correlation between same type/same code name <see cref="IParameterInfo"></see>s.
        /// </param>
        /// <returns>
        /// All <see cref="CorrelatedPairViewModel"></see>s in which there is a one- or two-way correlation with the
        /// specified <paramref name="codeNameOrDataPath"/>.
        /// </returns>
        IEnumerable<CorrelatedPairViewModel> GetPairsFor(string codeNameOrDataPath, CorrelatedPairDataPathCardinality inputCardinality = CorrelatedPairDataPathCardinality.AsPrimary, IMonteCarloPortfolio portfolio = null);

        /// <summary>
        /// Notifies when the underlying cache has been reset.
        /// </summary>
        IObservable<IReadOnlyCorrelationService> Reset { get; }

        /// <summary>
        /// Suspends notifications for cache reset until disposed.
        /// </summary>
        /// <param name="shouldNotifyOnDispose">Whether or not to automatically notify upon disposing of this subscription.</param>
        /// <returns>Can be disposed to resume notifications. Will also automatically resume after this object is disposed.</returns>
        IDisposable SuspendNotifications(bool shouldNotifyOnDispose = false);

        /// <summary>
        /// Rebuilds the cached <see cref="Controls.CorrelationViewModel"/>s.
        /// </summary>
        /// <param name="portfolio">
        /// If <see cref="CorrelationDefinition.UseOnlyForPortfolios"></see> is <c>true</c>, this portfolio will be
        /// used to detect correlation between same type/same code name <see cref="IParameterInfo"></see>s.
        /// </param>
        void RebuildViewModels(IMonteCarloPortfolio portfolio = null);
    }
}
