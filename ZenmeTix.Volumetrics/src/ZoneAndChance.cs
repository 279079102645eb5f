/*
 * A mutable value that pairs a zone Guid with a success flag and its geologic chance.
 */
using System;

namespace ZenmeTix.Volumetrics
{
    public struct ZoneAndChance
    {
        public Guid Uid;
        public bool isSuccesful;
        public double GeologicChance;
    }
}
