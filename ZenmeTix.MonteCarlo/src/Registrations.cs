/*
 * Builds the dependency container that Monte Carlo types are resolved from. RegisterTypes first
 * adds the mapping and correlation types. It then registers each distribution parameter class
 * under its own Key string, once as its concrete type and once as IDistributionParameters. A
 * parameter object can therefore be created from a stored key either as the exact type or through
 * the interface. Every registration is multi-instance, so each resolve returns a new object, and
 * Container exposes one shared container holding these registrations.
 */
using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.TinyIoC;
using System;

namespace ZenmeTix.MonteCarlo
{
   public static class Registrations
   {
      /// <summary>
      /// Lazy delays building until Container is first read. In its default thread-safe mode it
      /// creates the container once, even when several threads read it at the same time.
      /// </summary>
      private readonly static Lazy<TinyIoCContainer> _Container = new Lazy<TinyIoCContainer>(() => RegisterTypes(new TinyIoCContainer()));

      public static TinyIoCContainer Container
      {
         get
         {
            return _Container.Value;
         }
      }

      public static TinyIoCContainer RegisterTypes(TinyIoCContainer container)
      {
         // These four are registered without a key, as the default implementation of each
         // interface.
         container.Register<IDistributionMap, DistributionMap>().AsMultiInstance();
         container.Register<IDistributionMapping, DistributionMapping>().AsMultiInstance();
         container.Register<ICorrelation, Correlation>().AsMultiInstance();
         container.Register<ICorrelationList, CorrelationList>().AsMultiInstance();
         // beta
         container.Register<Distributions.BetaParameters.WithPercentiles, Distributions.BetaParameters.WithPercentiles>(Distributions.BetaParameters.WithPercentiles.Key).AsMultiInstance();
         // The keyed interface registration lets a caller resolve IDistributionParameters by key
         // and get the matching parameter class. TinyIoC tells registrations apart by service type
         // and name, so the same key can appear once for the concrete type and once for the
         // interface.
         container.Register<IDistributionParameters, Distributions.BetaParameters.WithPercentiles>(Distributions.BetaParameters.WithPercentiles.Key).AsMultiInstance();
         container.Register<Distributions.BetaParameters.WithAlphaBeta, Distributions.BetaParameters.WithAlphaBeta>(Distributions.BetaParameters.WithAlphaBeta.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.BetaParameters.WithAlphaBeta>(Distributions.BetaParameters.WithAlphaBeta.Key).AsMultiInstance();
         // beta pert
         container.Register<BetaPertParameters, BetaPertParameters>(BetaPertParameters.Key).AsMultiInstance();
         container.Register<IDistributionParameters, BetaPertParameters>(BetaPertParameters.Key).AsMultiInstance();
         // The WithPercentiles class nested under BetaPertParameters gets its own key, separate
         // from the plain BetaPertParameters key. These match the two beta pert keys that
         // DistributionFactory recognizes.
         container.Register<ZenmeTix.MonteCarlo.Distributions.BetaPertParameters.WithPercentiles, ZenmeTix.MonteCarlo.Distributions.BetaPertParameters.WithPercentiles>(ZenmeTix.MonteCarlo.Distributions.BetaPertParameters.WithPercentiles.Key).AsMultiInstance();
         container.Register<IDistributionParameters, ZenmeTix.MonteCarlo.Distributions.BetaPertParameters.WithPercentiles>(ZenmeTix.MonteCarlo.Distributions.BetaPertParameters.WithPercentiles.Key).AsMultiInstance();
         // lognormal
         container.Register<Distributions.LognormalParameters.WithMeanPercentileRatio>(Distributions.LognormalParameters.WithMeanPercentileRatio.Key).AsMultiInstance();
         // The single-type form registers the class as its own implementation; the interface
         // registrations for this group follow further down.
         container.Register<Distributions.LognormalParameters.WithPercentileAndPercentileRatio.P01>(Distributions.LognormalParameters.WithPercentileAndPercentileRatio.P01.Key).AsMultiInstance();
         container.Register<Distributions.LognormalParameters.WithMuSigma>(Distributions.LognormalParameters.WithMuSigma.Key).AsMultiInstance();
         container.Register<Distributions.LognormalParameters.WithPercentileMean>(Distributions.LognormalParameters.WithPercentileMean.Key).AsMultiInstance();
         container.Register<Distributions.LognormalParameters.WithPercentiles>(Distributions.LognormalParameters.WithPercentiles.Key).AsMultiInstance();
         // WithPercentiles is registered under the P99P01 key with the P99P01 subtype as its
         // implementation, matching the interface registration for that key. Resolving the concrete
         // type by that key returns the P99P01 subtype.
         container.Register<Distributions.LognormalParameters.WithPercentiles, Distributions.LognormalParameters.WithPercentiles.P99P01>(Distributions.LognormalParameters.WithPercentiles.P99P01.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithMeanPercentileRatio>(Distributions.LognormalParameters.WithMeanPercentileRatio.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithMuSigma>(Distributions.LognormalParameters.WithMuSigma.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithPercentileMean>(Distributions.LognormalParameters.WithPercentileMean.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithPercentiles>(Distributions.LognormalParameters.WithPercentiles.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithPercentiles.P99P01>(Distributions.LognormalParameters.WithPercentiles.P99P01.Key).AsMultiInstance();
         // Each of the six lognormal keys that DistributionFactory checks has an interface
         // registration here, including the P99P01 key and the
         // WithPercentileAndPercentileRatio.P01 key.
         container.Register<IDistributionParameters, Distributions.LognormalParameters.WithPercentileAndPercentileRatio.P01>(Distributions.LognormalParameters.WithPercentileAndPercentileRatio.P01.Key).AsMultiInstance();
         // normal
         container.Register<Distributions.NormalParameters.WithMeanStdDev>(Distributions.NormalParameters.WithMeanStdDev.Key).AsMultiInstance();
         container.Register<Distributions.NormalParameters.WithMeanVar>(Distributions.NormalParameters.WithMeanVar.Key).AsMultiInstance();
         container.Register<Distributions.NormalParameters.WithPercentileMean>(Distributions.NormalParameters.WithPercentileMean.Key).AsMultiInstance();
         container.Register<Distributions.NormalParameters.WithPercentiles>(Distributions.NormalParameters.WithPercentiles.Key).AsMultiInstance();
         // The four normal keys registered here are the same four that the normal branch of
         // DistributionFactory checks.
         container.Register<IDistributionParameters, Distributions.NormalParameters.WithMeanStdDev>(Distributions.NormalParameters.WithMeanStdDev.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.NormalParameters.WithMeanVar>(Distributions.NormalParameters.WithMeanVar.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.NormalParameters.WithPercentileMean>(Distributions.NormalParameters.WithPercentileMean.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.NormalParameters.WithPercentiles>(Distributions.NormalParameters.WithPercentiles.Key).AsMultiInstance();
         // triangular
         container.Register<TriangularParameters>(TriangularParameters.Key).AsMultiInstance();
         container.Register<IDistributionParameters, TriangularParameters>(TriangularParameters.Key).AsMultiInstance();
         // uniform
         container.Register<Distributions.UniformParameters.WithMinMax>(Distributions.UniformParameters.WithMinMax.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.UniformParameters.WithMinMax>(Distributions.UniformParameters.WithMinMax.Key).AsMultiInstance();
         // Only the P90P10 and P99P01 percentile forms are registered, each under its own key. The
         // uniform branch of DistributionFactory matches percentile forms by a type test on
         // UniformParameters.WithPercentiles rather than by key.
         container.Register<Distributions.UniformParameters.WithPercentiles.P90P10>(Distributions.UniformParameters.WithPercentiles.P90P10.Key).AsMultiInstance();
         container.Register<Distributions.UniformParameters.WithPercentiles.P99P01>(Distributions.UniformParameters.WithPercentiles.P99P01.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.UniformParameters.WithPercentiles.P90P10>(Distributions.UniformParameters.WithPercentiles.P90P10.Key).AsMultiInstance();
         container.Register<IDistributionParameters, Distributions.UniformParameters.WithPercentiles.P99P01>(Distributions.UniformParameters.WithPercentiles.P99P01.Key).AsMultiInstance();

         //non-parametric
         container.Register<EmpiricalParameters>(EmpiricalParameters.Key).AsMultiInstance();
         // Empirical is the only non-parametric class registered in this method; the wrapper-style
         // kinds are handled by registerWrapperStyleTypes.
         container.Register<IDistributionParameters, EmpiricalParameters>(EmpiricalParameters.Key).AsMultiInstance();

         // Returns the same container it was given, so the Lazy initializer can use the call
         // directly as its value.
         return container;
      }

      /// <summary>
      /// RegisterTypes does not call this, so the shared Container has no entries for these two
      /// keys unless a caller adds them. Each class is registered through the Type overload as its
      /// own type only, with no IDistributionParameters entry.
      /// </summary>
      [VisibleForTesting]
      internal static void registerWrapperStyleTypes(TinyIoCContainer container)
      {
         container.Register(typeof(ResamplingDistributionParameters), ResamplingDistributionParameters.Key).AsMultiInstance();
         container.Register(typeof(SpikingDistributionParameters), SpikingDistributionParameters.Key).AsMultiInstance();
      }
   }
}
