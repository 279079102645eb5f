/*
 * Describes a named group of zones: its Guid, active flag, display colour hex, member zone Guids,
 * one aggregate chance value, a settable Index and a read-only Number.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IAggregateZoneModel
    {
        string Name
        {
            get;
            set;
        }

        Guid Guid
        {
            get;
            set;
        }

        bool IsActive
        {
            get;
            set;
        }

        string ColorHex
        {
            get;
            set;
        }

        /// <summary>
        /// Members are held only as zone Guids, not as zone objects.
        /// </summary>
        List<Guid> ZoneMembers
        {
            get;
            set;
        }

        double AggregateChance
        {
            get;
            set;
        }

        int Index
        {
            get;
            set;
        }

        int Number
        {
            get;
        }
    }
}
