/*
 * Holds variables and their correlations, with a preparation step and a SampleAndUpdate step.
 */
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
   public interface IVariableSamplerAndUpdater
   {
      ICorrelationList Correlations { get; }
      IList<IVariable> Variables { get; }
      void PrepareForSampling();
      void SampleAndUpdate();
   }
}
