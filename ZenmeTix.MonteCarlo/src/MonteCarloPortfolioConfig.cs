/*
 * Portfolio settings for simulation: a trial count that defaults to 1000 and a last simulation
 * date that starts at DateTime.MinValue. Both setters go through MutateAndNotify with
 * RaisePropertyChanged so bound observers are informed of changes.
 */
using System;

using ZenmeTix.Extensions;

namespace ZenmeTix.MonteCarlo
{
   public abstract class MonteCarloPortfolioConfig : PortfolioConfig, IMonteCarloPortfolioConfig
   {
      private int _SimulationTrials;
      private DateTime _LastSimulationDate;

      protected MonteCarloPortfolioConfig()
      {
         SimulationTrials = 1000;
         LastSimulationDate = DateTime.MinValue;
      }

      public int SimulationTrials
      {
         get => _SimulationTrials;
         set => this.MutateAndNotify(ref _SimulationTrials, value, RaisePropertyChanged, nameof(SimulationTrials));
      }

      public DateTime LastSimulationDate
      {
         get => _LastSimulationDate;
         set => this.MutateAndNotify(ref _LastSimulationDate, value, RaisePropertyChanged, nameof(LastSimulationDate));
      }
   }
}
