/*
 * Contract for distribution parameter sets: hard limits set together via SetLimits, a validator
 * kept out of JSON, plus validation, by-value copying and change notification.
 */
using System.ComponentModel;
using ZenmeTix.Json;
using ZenmeTix.Utility;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo.Distributions
{
   public interface IDistributionParameters : IValidatable, ICopiesByValue<IDistributionParameters>, IVirtuallyTyped,
      INotifyPropertyChanged
   {
      double AbsoluteMinimum { get; }
      double AbsoluteMaximum { get; }
      void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum);
      [JsonIgnore]
      Validator<double> Validator { get; set; }
   }
}
