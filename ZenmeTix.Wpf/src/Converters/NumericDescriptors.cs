/*
 * Classifies a number as zero, signed, infinite, NaN, or a parse error.
 */
namespace ZenmeTix.Wpf.Converters
{
    public enum NumericDescriptors
    {
        Zero,
        Positive,
        Negative,
        PositiveInfinity,
        NegativeInfinity,
        NaN,
        ParseError
    }
}
