using System;
using System.Runtime.CompilerServices;

namespace ZenmeTix
{
  /// <summary>
  /// Provides additional mathematical functions not included in <see cref="T:System.Math"/>.
  /// </summary>
  /// <remarks>
  /// Unless noted otherwise, all of these functions should be fast.
  /// </remarks>
  public static class MoreMath
  {
    /// <summary>
    /// Represents the default epsilon comparison value for single-precision floating points.
    /// </summary>
    public const float EpsilonF = 0.000001F;

    /// <summary>
    /// Epsilon comparison value for double-precision floating points.
    /// </summary>
    public const double Epsilon = 0.000000001;

    /// <summary>
    /// Performs linear interpolation between <paramref name="y1"/> and <paramref name="y2"/>,
    /// at the specified <paramref name="knownX"/> on a linear scale of <paramref name="x1"/>
    /// and <paramref name="x2"/>.
    /// </summary>
    /// <param name="x1">The x-coordinate of start.</param>
    /// <param name="y1">The y-coordinate of start.</param>
    /// <param name="x2">The end x-coordinate.</param>
    /// <param name="y2">The end y-coordinate.</param>
    /// <param name="knownX">The x-coordinate where y will be interpolated.</param>
    /// <remarks>
    /// This should extrapolate if the value is outside of the provided range.
    /// </remarks>
    public static double Interpolate(double x1, double y1,
                                     double x2, double y2, double knownX)
    {
      return ((knownX - x1) * (y2 - y1) / (x2 - x1)) + y1;
    }

    /// <summary>
    /// Performs linear interpolation between <paramref name="y1"/> and <paramref name="y2"/>,
    /// at the specified <paramref name="knownX"/> on a linear scale of <paramref name="x1"/>
    /// and <paramref name="x2"/>.
    /// </summary>
    /// <param name="x1">The x-coordinate of start.</param>
    /// <param name="y1">The y-coordinate of start.</param>
    /// <param name="x2">The end x-coordinate.</param>
    /// <param name="y2">The end y-coordinate.</param>
    /// <param name="knownX">The x-coordinate where y will be interpolated.</param>
    /// <remarks>
    /// This should extrapolate if the value is outside of the provided range.
    /// </remarks>
    public static float Interpolate(float x1, float y1,
                                    float x2, float y2, float knownX)
    {
      return ((knownX - x1) * (y2 - y1) / (x2 - x1)) + y1;
    }

    /// <summary>
    /// Performs linear interpolation between <paramref name="a"/> and <paramref name="b"/>, given an interpolation value <paramref name="t"/>.
    /// </summary>
    /// <param name="a">The value to interpolate from.</param>
    /// <param name="b">The value to interpolate to.</param>
    /// <param name="t">The value used to interpolate with.</param>
    /// <example>
    ///   <code source="MoreMathSample.cs" region="MoreMath.Lerp" language="CSharp" />
    /// </example>
    public static double Lerp(double a, double b, double t)
    {
      return a + (t * (b - a));
    }

    /// <summary>
    /// Performs linear interpolation between <paramref name="a"/> and <paramref name="b"/>, given an interpolation value <paramref name="t"/>.
    /// </summary>
    /// <param name="a">The value to interpolate from.</param>
    /// <param name="b">The value to interpolate to.</param>
    /// <param name="t">The value used to interpolate with.</param>
    /// <example>
    ///   <code source="MoreMathSample.cs" region="MoreMath.Lerp" language="CSharp" />
    /// </example>
    public static float Lerp(float a, float b, float t)
    {
      return a + (t * (b - a));
    }

    /// <summary>
    /// Calculates the linear parameter <paramref name="t"/> that produces the interpolant <paramref name="value"/> within the
    /// range [<paramref name="a"/>, <paramref name="b"/>].
    /// </summary>
    /// <param name="a">Start value.</param>
    /// <param name="b">End value.</param>
    /// <param name="value">Value between start and end.</param>
    public static double InvLerp(double a, double b, double value)
    {
      return (value - a) / (b - a);
    }

    /// <summary>
    /// Calculates the linear parameter <paramref name="t"/> that produces the interpolant <paramref name="value"/> within the
    /// range [<paramref name="a"/>, <paramref name="b"/>].
    /// </summary>
    /// <param name="a">Start value.</param>
    /// <param name="b">End value.</param>
    /// <param name="value">Value between start and end.</param>
    public static float InvLerp(float a, float b, float value)
    {
      return (value - a) / (b - a);
    }

    /// <summary>
    /// Converts the given value from a point on the linear scale defined between
    /// <paramref name="x1"/> and <paramref name="x2"/>, to a point on a linear scale defined
    /// between <paramref name="y1"/> and <paramref name="y2"/>
    /// </summary>
    /// <param name="x1">The minimum value of the scale to convert from.</param>
    /// <param name="x2">The maximum value of the scale to convert from.</param>
    /// <param name="y1">The minimum value of the scale to convert to.</param>
    /// <param name="y2">The maximum value of the scale to convert to.</param>
    /// <param name="knownX">The known value between <paramref name="x1"/> and <paramref name="x2"/> to convert.</param>
    /// <returns>
    /// The value on the scale defined by <paramref name="y1"/> and <paramref name="y2"/> that matches <paramref name="knownX"/> on
    /// the scale defined between <paramref name="x1"/> and <paramref name="x2"/>
    /// </returns>
    public static double LinearRemap(double x1, double x2, double y1, double y2, double knownX)
    {
      return Lerp(y1, y2, InvLerp(x1, x2, knownX));
    }

    /// <summary>
    /// Converts the given value from a point on the linear scale defined between
    /// <paramref name="x1"/> and <paramref name="x2"/>, to a point on a linear scale defined
    /// between <paramref name="y1"/> and <paramref name="y2"/>
    /// </summary>
    /// <param name="x1">The minimum value of the scale to convert from.</param>
    /// <param name="x2">The maximum value of the scale to convert from.</param>
    /// <param name="y1">The minimum value of the scale to convert to.</param>
    /// <param name="y2">The maximum value of the scale to convert to.</param>
    /// <param name="knownX">The known value between <paramref name="x1"/> and <paramref name="x2"/> to convert.</param>
    /// <returns>
    /// The value on the scale defined by <paramref name="y1"/> and <paramref name="y2"/> that matches <paramref name="knownX"/> on
    /// the scale defined between <paramref name="x1"/> and <paramref name="x2"/>
    /// </returns>
    public static float LinearRemap(float x1, float x2, float y1, float y2, float knownX)
    {
      return Lerp(y1, y2, InvLerp(x1, x2, knownX));
    }

    /// <summary>
    /// Interpolates exponentially between <paramref name="a"/> and <paramref name="b"/>, at <paramref name="x"/> percent between the two.
    /// </summary>
    /// <param name="a">Lower bound.</param>
    /// <param name="b">Upper bound.</param>
    /// <param name="x">Percent distance between the two bounds.</param>
    public static double Eerp(double a, double b, double x)
    {
      return a * Math.Pow(b / a, x);
    }

    /// <summary>
    /// Interpolates exponentially between <paramref name="a"/> and <paramref name="b"/>, at <paramref name="x"/> percent between the two.
    /// </summary>
    /// <param name="a">Lower bound.</param>
    /// <param name="b">Upper bound.</param>
    /// <param name="x">Percent distance between the two bounds.</param>
    public static float Eerp(float a, float b, float x)
    {
      return a * Convert.ToSingle(Math.Pow(b / a, x));
    }

    /// <summary>
    /// Converts the given value from a point on the linear scale defined between
    /// <paramref name="x1"/> and <paramref name="x2"/>, to a point on an exponentiated scale defined
    /// between <paramref name="y1"/> and <paramref name="y2"/>, using <see cref="Eerp(float, float, float)"/>.
    /// </summary>
    /// <param name="x1">The minimum value of the scale to convert from.</param>
    /// <param name="x2">The maximum value of the scale to convert from.</param>
    /// <param name="y1">The minimum value of the scale to convert to.</param>
    /// <param name="y2">The maximum value of the scale to convert to.</param>
    /// <param name="knownX">The known value between <paramref name="x1"/> and <paramref name="x2"/> to convert.</param>
    /// <returns>
    /// The value on the scale defined by <paramref name="y1"/> and <paramref name="y2"/> that matches <paramref name="knownX"/> on
    /// the scale defined between <paramref name="x1"/> and <paramref name="x2"/>
    /// </returns>
    public static double LinearToExponentialRemap(double x1, double x2, double y1, double y2, double knownX)
    {
      return Eerp(y1, y2, InvLerp(x1, x2, knownX));
    }

    /// <summary>
    /// Converts the given value from a point on the linear scale defined between
    /// <paramref name="x1"/> and <paramref name="x2"/>, to a point on an exponentiated scale defined
    /// between <paramref name="y1"/> and <paramref name="y2"/>, using <see cref="Eerp(float, float, float)"/>.
    /// </summary>
    /// <param name="x1">The minimum value of the scale to convert from.</param>
    /// <param name="x2">The maximum value of the scale to convert from.</param>
    /// <param name="y1">The minimum value of the scale to convert to.</param>
    /// <param name="y2">The maximum value of the scale to convert to.</param>
    /// <param name="knownX">The known value between <paramref name="x1"/> and <paramref name="x2"/> to convert.</param>
    /// <returns>
    /// The value on the scale defined by <paramref name="y1"/> and <paramref name="y2"/> that matches <paramref name="knownX"/> on
    /// the scale defined between <paramref name="x1"/> and <paramref name="x2"/>
    /// </returns>
    public static float LinearToExponentialRemap(float x1, float x2, float y1, float y2, float knownX)
    {
      return Eerp(y1, y2, InvLerp(x1, x2, knownX));
    }

    /// <summary>
    /// Determines whether the first and second value are within 1e-09 of each other.
    /// </summary>
    /// <param name="first">The first value.</param>
    /// <param name="second">The second value.</param>
    /// <param name="epsilon">The comparison threshold.</param>
    /// <returns>True if the two values are approximately equal; otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AlmostEquals(this double first, double second, double epsilon = Epsilon)
    {
      return double.IsNaN(first) && double.IsNaN(second) || Math.Abs(first - second) <= epsilon || double.IsPositiveInfinity(first) && double.IsPositiveInfinity(second) || double.IsNegativeInfinity(first) && double.IsNegativeInfinity(second);
    }

    /// <summary>
    /// Determines whether the first and second value are within 1e-06 of each other.
    /// </summary>
    /// <param name="first">The first value.</param>
    /// <param name="second">The second value.</param>
    /// <param name="epsilon">The comparison threshold.</param>
    /// <returns>True if the two values are approximately equal; otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AlmostEquals(this float first, float second, float epsilon = EpsilonF)
    {
      return double.IsNaN(first) && double.IsNaN(second) || Math.Abs(first - second) <= epsilon || float.IsPositiveInfinity(first) && second == double.PositiveInfinity || (first == double.NegativeInfinity && float.IsNegativeInfinity(second));
    }

    /// <summary>
    /// Determines whether the two doubles are approximately equal.
    /// </summary>
    /// <param name="first">The first value.</param>
    /// <param name="second">The second value.</param>
    /// <param name="epsilon">The comparison threshold.</param>
    /// <returns>True if the two values are approximately equal; otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreEqual(this double first, double second, double epsilon = Epsilon)
    {
      return double.IsNaN(first) && double.IsNaN(second) || Math.Abs(first - second) <= epsilon || double.IsPositiveInfinity(first) && second == double.PositiveInfinity || (first == double.NegativeInfinity && double.IsNegativeInfinity(second));
    }

    /// <summary>
    /// Determines whether the two floats are approximately equal.
    /// </summary>
    /// <param name="first">The first value.</param>
    /// <param name="second">The second value.</param>
    /// <param name="epsilon">The comparison threshold.</param>
    /// <returns>True if the two values are approximately equal; otherwise false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreEqual(float first, float second, float epsilon = EpsilonF)
    {
      return double.IsNaN(first) && double.IsNaN(second) || Math.Abs(first - second) <= epsilon || float.IsPositiveInfinity(first) && second == double.PositiveInfinity || (first == double.NegativeInfinity && float.IsNegativeInfinity(second));
    }

    /// <summary>
    /// Creates a general clamping function.
    /// <remarks>
    /// This will return <paramref name="upperLimit"/> if the input value is greater than
    /// <paramref name="upperLimit"/>, <paramref name="lowerLimit"/> if the value is less than
    /// <paramref name="lowerLimit"/>, or the original value if it is already within those limits.
    /// </remarks>
    /// </summary>
    /// <param name="value">The value to clamp.</param>
    /// <param name="lowerLimit">The lower clamping limit.</param>
    /// <param name="upperLimit">The upper clamping limit.</param>
    /// <returns>
    /// Returns a range-limited version of <paramref name="value"/>, representing the original value clamped to the range
    /// [<paramref name="lowerLimit"/>, <paramref name="upperLimit"/>].
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int Clamp(int value, int lowerLimit = int.MinValue, int upperLimit = int.MaxValue)
    {
      return value >= lowerLimit ? (value <= upperLimit ? value : upperLimit) : lowerLimit;
    }

    /// <summary>
    /// Creates a general clamping function.
    /// <remarks>
    /// This will return <paramref name="upperLimit"/> if the input value is greater than
    /// <paramref name="upperLimit"/>, <paramref name="lowerLimit"/> if the value is less than
    /// <paramref name="lowerLimit"/>, or the original value if it is already within those limits.
    /// </remarks>
    /// </summary>
    /// <param name="value">The value to clamp.</param>
    /// <param name="lowerLimit">The lower clamping limit.</param>
    /// <param name="upperLimit">The upper clamping limit.</param>
    /// <returns>
    /// Returns a range-limited version of <paramref name="value"/>, representing the original value clamped to the range
    /// [<paramref name="lowerLimit"/>, <paramref name="upperLimit"/>].
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Clamp(this double value, double lowerLimit = double.MinValue, double upperLimit = double.MaxValue)
    {
      return double.IsNaN(value) || value < lowerLimit ? lowerLimit : (value <= upperLimit ? value : upperLimit);
    }

    /// <summary>
    /// Creates a general clamping function.
    /// <remarks>
    /// This will return <paramref name="upperLimit"/> if the input value is greater than
    /// <paramref name="upperLimit"/>, <paramref name="lowerLimit"/> if the value is less than
    /// <paramref name="lowerLimit"/>, or the original value if it is already within those limits.
    /// </remarks>
    /// </summary>
    /// <param name="value">The value to clamp.</param>
    /// <param name="lowerLimit">The lower clamping limit.</param>
    /// <param name="upperLimit">The upper clamping limit.</param>
    /// <returns>
    /// Returns a range-limited version of <paramref name="value"/>, representing the original value clamped to the range
    /// [<paramref name="lowerLimit"/>, <paramref name="upperLimit"/>].
    /// </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Clamp(float value, float lowerLimit = float.MinValue, float upperLimit = float.MaxValue)
    {
      return value < lowerLimit ? lowerLimit : (value > upperLimit ? upperLimit : value);
    }
  }
}
