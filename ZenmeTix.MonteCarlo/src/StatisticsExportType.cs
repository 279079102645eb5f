/*
 * Marks exported statistics as input, output or not determined.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum StatisticsExportType
   {
      Indeterminate,
      Input,
      Output
   }
}
