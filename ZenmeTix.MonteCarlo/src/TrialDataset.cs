/*
 * Holds per-trial ranking records: TrialInfoList sorts trials by value and gives each a rank and
 * an exceedance-style percentile, tracking once-only sorted and ranked flags, and can copy itself
 * into an independent list. TrialInfo is an immutable record of trial number, value, rank and
 * percentiles, and TrialDataWithInfo pairs one such record with that trial's data.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
    public partial interface ITrialInfoList : IList<TrialInfo> { }

    


    public class TrialInfoList
        : List<TrialInfo>, ITrialInfoList, ICopiesByValue<ITrialInfoList>
    {
        public TrialInfoList(IEnumerable<TrialInfo> infos)
            : base(infos)
        { }

        public TrialInfoList(int capacity)
            : base(capacity)
        { }

        public TrialInfoList()
            : base()
        { }

        /// <summary>
        /// Neither flag is ever cleared, so after items are added or replaced, SortByValue and
        /// RankByValue leave the list as it is.
        /// </summary>
        public bool IsSorted { get; private set; }

        public bool IsRanked { get; private set; }

        public void SortByValue()
        {
            if (!this.IsSorted)
            {
                // Ascending by value; double.CompareTo orders NaN below every number, so NaN
                // placeholders come first.
                this.Sort((x, y) => x.Value.CompareTo(y.Value));
            }

            this.IsSorted = true;
        }

        /// <summary>
        /// Rank n is assigned in sorted order, and the percentile is 1 - (n + offset) / Count. With
        /// 4 items and Midpoint the percentiles are 0.875, 0.625, 0.375 and 0.125. With Beveridge they
        /// are 1.0, 0.75, 0.5 and 0.25, so the highest value gets the lowest percentile.
        /// </summary>
        public void RankByValue(ProbitPlottingMethod method = ProbitPlottingMethod.Midpoint)
        {
            this.SortByValue();

            if (!this.IsRanked)
            {
                // Midpoint shifts each percentile down by half a step; Beveridge uses no shift.
                double offset =
                    (method == ProbitPlottingMethod.Beveridge) ? 
                        0.0 : 
                        0.5;

                for (int n = 0; n < this.Count; n++)
                {
                    // Only Trial and Value carry over; the constructor defaults set
                    // ReferencePercentile to NaN and OffsetFromReference to 0.
                    this[n] = new TrialInfo(this[n].Trial, this[n].Value, n, 1 - (n + offset) / this.Count);
                }
            }

            this.IsRanked = true;
        }

        public IEnumerable<double> Values
        {
            get
            {
                // Deferred projection, so it reflects the list's contents at enumeration time.
                return this.Select(x => x.Value);
            }
        }

        public ITrialInfoList Copy()
        {
            // TrialInfo is a struct, so the array holds independent values. The new list starts
            // with IsSorted and IsRanked false.
            var newSet = new TrialInfo[this.Count];

            this.CopyTo(newSet);

            return new TrialInfoList(newSet);
        }
    }


    public struct TrialInfo
    {
        /// <summary>
        /// Trial -1 and rank -1 mark the absence of a real trial.
        /// </summary>
        public static TrialInfo Default = new TrialInfo(-1, double.NaN, -1, double.NaN, double.NaN, 0);

        public TrialInfo(int trial, double value, int rank = 0, double percentile = double.NaN, double referencePercentile = double.NaN, int offsetFromReference = 0)
        {
            this.Trial = trial;
            this.Value = value;
            this.Percentile = percentile;
            this.ReferencePercentile = referencePercentile;
            this.OffsetFromReference = offsetFromReference;
            this.Rank = rank;
        }

        public int Trial { get; }
        public double Value { get; }
        public double Percentile { get; }
        public int Rank { get; }
        public double ReferencePercentile { get; }
        public int OffsetFromReference { get; }
        
        public string ValueAndPercentile
        {
            get
            {
                // Example: value 12.34 at percentile 0.875 formats as "12.3 @ ~P87.50"; the N1
                // group separator follows the current culture.
                return $"{this.Value:N1} @ ~P{this.Percentile * 100:00.00}";
            }
        }

        public override string ToString()
        {
            return $"{this.Trial} - {this.Value:N1} @ ~P{this.Percentile*100:00.00}";
        }
    }

    /// <summary>
    /// Immutable pair of one trial's info and its data value.
    /// </summary>
    public class TrialDataWithInfo<T>
    {
        public TrialDataWithInfo(TrialInfo trialInfo, T data)
        {
            this.TrialInfo = trialInfo;
            this.Data = data;
        }

        public TrialInfo TrialInfo { get; }
        public T Data { get; }
    }
}
