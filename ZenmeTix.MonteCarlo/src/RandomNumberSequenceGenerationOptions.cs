/*
 * Chooses whether random numbers follow a fixed sequence or a random one.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum RandomNumberSequenceGenerationOptions
   {
      UseFixedSequence,
      UseRandomSequence
   }
}
