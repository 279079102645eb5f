/*
 * Turns a distribution parameter object into a MathNet IDistribution. It matches the object's
 * VirtualType key against the known parameter keys and hands the object, with a Random, to the
 * matching distribution's factory. A DistributionFactory instance holds that mapping delegate and
 * an optional random source of its own, and CreateDistribution picks the Random and calls the
 * delegate. The static constructor creates a shared SystemRandomSource and the Default instance,
 * which uses DefaultFactoryMethod and has no random source of its own.
 */
using ZenmeTix.Annotations;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;
using MathNet.Numerics.Random;
using System;
using IDistribution = MathNet.Numerics.Distributions.IDistribution;

namespace ZenmeTix.MonteCarlo
{
   public class DistributionFactory : IDistributionFactory
   {
      #region Static
      #region Public Properties
      /// <summary>
      /// Set once by the static constructor; it maps with DefaultFactoryMethod and falls back to
      /// the shared random source.
      /// </summary>
      public static DistributionFactory Default
      {
         get;
      }

      [CanBeNull]
      public static Func<IDistributionParameters, Random, IDistribution> DefaultFactoryMethod
      {
         // Each read builds a new delegate. Branches are tested top to bottom and the first match
         // wins, so a key listed in two branches would go to the earlier one.
         get
         {
            return new Func<IDistributionParameters, Random, IDistribution>((x, rand) =>
            {
               // load all known lognormal types
               if (x.VirtualType == Distributions.LognormalParameters.WithMeanPercentileRatio.Key ||
                   x.VirtualType == Distributions.LognormalParameters.WithPercentileAndPercentileRatio.P01.Key ||
                   x.VirtualType == Distributions.LognormalParameters.WithMuSigma.Key ||
                   x.VirtualType == Distributions.LognormalParameters.WithPercentileMean.Key ||
                   x.VirtualType == Distributions.LognormalParameters.WithPercentiles.Key ||
                   x.VirtualType == Distributions.LognormalParameters.WithPercentiles.P99P01.Key)
               {
                  return LogNormal.WithParameters(x, rand);
               }
               // normal
               else if (x.VirtualType == Distributions.NormalParameters.WithMeanStdDev.Key ||
                        x.VirtualType == Distributions.NormalParameters.WithMeanVar.Key ||
                        x.VirtualType == Distributions.NormalParameters.WithPercentileMean.Key ||
                        x.VirtualType == Distributions.NormalParameters.WithPercentiles.Key)
               {
                  return Normal.WithParameters(x, rand);
               }
               // unit beta - beta pert
               else if (x.VirtualType == BetaPertParameters.Key ||
                        x.VirtualType == BetaPertParameters.WithPercentiles.Key)
               {
                  return BetaPert.WithParameters(x, rand);
               }
               //unit beta
               else if (x.VirtualType == Distributions.BetaParameters.WithAlphaBeta.Key ||
                        x.VirtualType == Distributions.BetaParameters.WithPercentiles.Key)
               {
                  return Beta.WithParameters(x, rand);
               }
               // triangular distribution
               else if (x.VirtualType == TriangularParameters.Key)
               {
                  return Triangular.WithParameters(x, rand);
               }
               // uniform distributions
               else if (x.VirtualType == Distributions.UniformParameters.WithMinMax.Key ||
                        x is Distributions.UniformParameters.WithPercentiles)
               {
                  // WithMinMax is matched by key, but the percentile forms are matched by a type
                  // test. Any object of UniformParameters.WithPercentiles or a type derived from
                  // it lands here, whatever its VirtualType.
                  return Uniform.WithParameters(x, rand);
               }
               // no parameter implementations
               else if (x.VirtualType == SpikingDistributionParameters.Key)
               {
                  // The three wrapper kinds below pass null as the middle argument. The spiking
                  // and resampling calls fix the generic argument to IDistributionParameters.
                  return SpikingContinuousDistribution.WithParameters<IDistributionParameters>(x, null, rand);
               }
               else if (x.VirtualType == ResamplingDistributionParameters.Key)
               {
                  return ResamplingContinuousDistribution.WithParameters<IDistributionParameters>(x, null, rand);
               }
               else if (x.VirtualType == SampleScalerParameters.Key)
               {
                  return SampleScaler.WithParameters(x, null, rand);
               }
               else if (x.VirtualType == EmpiricalParameters.Key)
               {
                  // Empirical is built through its constructor rather than a WithParameters
                  // helper.
                  return new Empirical(x, rand);
               }
               else // unrecognized
               {
                  // An unrecognized key gives null rather than an exception, and
                  // CreateDistribution passes that null on to its caller.
                  return null;
               }
            });
         }
      }
      #endregion Public Properties
      #region Private Properties
      /// <summary>
      /// This is static and shared across every factory instance. It applies when a factory was
      /// constructed without a random source and no random is passed per call.
      /// </summary>
      private static Random _randomSource;
      #endregion Private Properties
      #region Constructors
      /// <summary>
      /// Runs once, before Default is first read. InitializeDefault assigns another new
      /// SystemRandomSource, so the shared source that remains is the one created there.
      /// </summary>
      static DistributionFactory()
      {
         _randomSource = new SystemRandomSource();
         Default = InitializeDefault();
      }
      #endregion Constructors

      private static DistributionFactory InitializeDefault()
      {
         _randomSource = new SystemRandomSource();
         // This constructor passes a null random source, so Default uses the shared field that was
         // just set unless a random is passed per call.
         return new DistributionFactory(DefaultFactoryMethod);
      }
      #endregion
      #region Private Fields
      /// <summary>
      /// Every CreateDistribution call goes through this delegate. Passing a custom delegate
      /// replaces the key matching of DefaultFactoryMethod entirely.
      /// </summary>
      private readonly Func<IDistributionParameters, Random, IDistribution> _factoryMethod;
      private readonly Random _instanceRandomSource;
      #endregion Private Fields
      #region Constructors
      /// <summary>
      /// Leaves the instance source null, so calls made without a per-call Random use the shared
      /// static source.
      /// </summary>
      public DistributionFactory(Func<IDistributionParameters, Random, IDistribution> factoryMethod) :
         this(factoryMethod, null)
      {
      }

      public DistributionFactory(Func<IDistributionParameters, Random, IDistribution> factoryMethod, Random randomSource)
      {
         _factoryMethod = factoryMethod;
         // The source belongs to this instance only; null means the shared static source is used.
         _instanceRandomSource = randomSource;
      }
      #endregion Constructors
      #region Public Methods
      /// <summary>
      /// Example: Default.CreateDistribution(p) with no Random uses the shared source. new
      /// DistributionFactory(f, r).CreateDistribution(p, r2) uses r2, and the same call without r2
      /// uses r.
      /// </summary>
      public IDistribution CreateDistribution(IDistributionParameters parameters, Random randomSource = null)
      {
         // The null check runs before the delegate reads VirtualType from the parameters.
         Ensure.ArgumentNotNull(parameters, nameof(parameters));
         // A per-call source takes precedence, then this instance's source, then the shared static
         // source.
         return _factoryMethod(parameters, randomSource ?? _instanceRandomSource ?? _randomSource);
      }

      /// <summary>
      /// The as cast gives null both when the delegate returns null and when the result is not a T,
      /// so a null result doesn't say which of the two happened.
      /// </summary>
      public T CreateDistribution<T>(IDistributionParameters parameters, Random randomSource = null) where T : class, IDistribution
      {
         return CreateDistribution(parameters, randomSource) as T;
      }
      #endregion Public Methods
   }
}
