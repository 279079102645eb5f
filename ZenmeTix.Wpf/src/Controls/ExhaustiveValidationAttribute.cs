using System;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Marks a property whose value is validated in full (every member), not only for presence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExhaustiveValidationAttribute : Attribute
    {
    }
}
