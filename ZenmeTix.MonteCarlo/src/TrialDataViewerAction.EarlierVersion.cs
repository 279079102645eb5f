/*
 * States for pre-filtering, ranking and filtering, each as in-progress and done.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum TrialDataViewerAction
   {
      Undefined,
      Initialized,
      PreFiltering,
      PreFiltered,
      Ranking,
      Ranked,
      Filtering,
      Filtered
   }
}
