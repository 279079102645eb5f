/*
 * Mutable value pair tying a percentile to the value found at it.
 */
namespace ZenmeTix.MonteCarlo
{
    public struct PercentileValue
    {
        public float Percentile;
        public float Value;
        public PercentileValue(float percentile, float value)
        {
            Percentile = percentile;
            Value = value;
        }
    }
}
