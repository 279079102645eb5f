/*
 * Two condensate recovery options, each with a Description string for display, with conversion
 * going through EnumDescriptionTypeConverter.
 */
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum CondensateRecoveryType
    {
        [Description("Non-Retrograde")]
        NonRetrograde,
        [Description("Retrograde")]
        Retrograde,
    }
}
