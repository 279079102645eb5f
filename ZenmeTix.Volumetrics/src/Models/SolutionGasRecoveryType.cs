/*
 * Two solution gas recovery options with Description text for display, converted through
 * EnumDescriptionTypeConverter.
 */
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SolutionGasRecoveryType
    {
        [Description("Pressure Support")]
        PressureSupport,
        [Description("Pressure Depletion")]
        PressureDepletion,
    }
}
