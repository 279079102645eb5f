/*
 * Immutable value holding how many trial states are stored, with Default meaning zero.
 */
namespace ZenmeTix.MonteCarlo
{
   public struct TrialDataStorageState
   {
      public TrialDataStorageState(int storedStateCount)
      {
         StoredStateCount = storedStateCount;
      }

      public int StoredStateCount { get; }

      public static TrialDataStorageState Default { get; } = new TrialDataStorageState(0);
   }
}
