/*
 * Tracked property backed by a distribution, with a SampleAndUpdate step; the generic form also
 * implements ITrackedProperty<T>.
 */
using ZenmeTix.Utility;
using MathNet.Numerics.Distributions;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
   public interface IVariable : ITrackedProperty
   {
      IDistribution Distribution { get; }
      void SampleAndUpdate();
   }

   public interface IVariable<T> : IVariable, ITrackedProperty<T>
   {
   }
}
