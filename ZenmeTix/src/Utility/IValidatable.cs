namespace ZenmeTix.Utility
{
    /// <summary>
    /// An object that can check its own values.
    /// </summary>
    public interface IValidatable
    {
        ValidationResult Validate();
    }

    /// <summary>
    /// Checks a single value.
    /// </summary>
    public delegate ValidationResult Validator<T>(T value);

    /// <summary>
    /// An object that can make an independent copy of itself holding the same values.
    /// </summary>
    public interface ICopiesByValue<T>
    {
        T Copy();
    }
}
