/*
 * Under Flags, CommercialSuccess is 3, which is the bitwise combination of the values 1 and 2.
 */
using System;

namespace ZenmeTix.Volumetrics.Models
{
    [Flags]
    public enum OutcomeFlag
    {
        GeologicFailure = 1,
        CommercialFailure = 2,
        CommercialSuccess = 3,
    }
}
