/*
 * Distinguishes cumulative from reverse-cumulative probability as two separate modes.
 */
namespace ZenmeTix.Wpf.Charting
{
    public enum CumulativeProbabilityMode
    {
        ReverseCumulative,
        Cumulative
    }
}
