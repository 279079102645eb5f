/*
 * Base class for Monte Carlo applications. The constructor records the most recently constructed
 * instance in the static CurrentMonteCarlo. InitializeApp creates the simulator and the
 * distribution factory through overridable factory methods, and the simulator is cleared and reset
 * whenever the active portfolio changes. Monte Carlo registrations are added to the IoC container
 * after the base registrations.
 */
using System;

using ZenmeTix.Licensing;
using ZenmeTix.TinyIoC;

using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
   public abstract class MonteCarloApp<TPortfolio, TConfig> : App<TPortfolio, TConfig>, IMonteCarloApp
      where TPortfolio : class, IMonteCarloPortfolio
      where TConfig : IMonteCarloApplicationConfiguration
   {
      public static MonteCarloApp<TPortfolio, TConfig> CurrentMonteCarlo { get; private set; }

      protected MonteCarloApp(string name, ILicense license) : base(name, license)
      {
         CurrentMonteCarlo = this;
         // A default factory is available right after construction; InitializeApp later replaces
         // it with whatever GetDistributionFactory returns.
         DistributionFactory = new DistributionFactory(ZenmeTix.MonteCarlo.DistributionFactory.DefaultFactoryMethod);
      }

      public ISimulator Simulator { get; private set; }

      public IDistributionFactory DistributionFactory { get; private set; }

      protected override void InitializeApp()
      {
         base.InitializeApp();

         Simulator = GetSimulator();
         DistributionFactory = GetDistributionFactory();

         // Null-conditional because an override of GetSimulator may return null.
         Portfolios.ActiveChanged.Subscribe(_ => Simulator?.ClearAndReset());
      }

      protected override void ConfigureApplicationContainer(TinyIoCContainer container)
      {
         base.ConfigureApplicationContainer(container);

         Registrations.RegisterTypes(container);
      }

      public virtual ISimulator GetSimulator()
      {
         // No per-correlation random source is supplied.
         return new Simulator(Config, (Func<ICorrelation, Random>)null);
      }

      public virtual IDistributionFactory GetDistributionFactory()
      {
         return new DistributionFactory(ZenmeTix.MonteCarlo.DistributionFactory.DefaultFactoryMethod);
      }

      IMonteCarloApplicationConfiguration IMonteCarloApp.Config => Config;

      protected override JsonSerializer GetSerializer()
      {
         return base.GetSerializer();
      }
   }
}
