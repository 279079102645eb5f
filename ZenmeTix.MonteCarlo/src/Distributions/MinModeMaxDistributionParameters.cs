/*
 * Holds a three-point distribution's minimum, likeliest and maximum, raising a property
 * notification on each change, and pulls the three values inside new absolute limits when those
 * limits change. Validate then checks the values against the same limits and against each other,
 * gathering every problem into one result instead of stopping at the first. Derived classes supply
 * the concrete distribution.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Extensions;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo.Distributions
{
   /// <summary>
   /// Base for distributions given by a minimum, a likeliest (mode) and a maximum value; holds the
   /// three values, pulls them inside new limits and checks them.
   /// </summary>
   public abstract class MinModeMaxDistributionParameters : DistributionParameterBase, IMinModeMaxDistributionParameters
   {
      private double _Minimum;
      private double _Likeliest;
      private double _Maximum;

      protected MinModeMaxDistributionParameters()
      {
      }

      /// <summary>
      /// The values are stored as given, with no ordering or range check; a switched or
      /// out-of-range triple is only reported later by Validate.
      /// </summary>
      protected MinModeMaxDistributionParameters(double minimum, double likeliest, double maximum)
      {
         Minimum = minimum;
         Likeliest = likeliest;
         Maximum = maximum;
      }

      public double Minimum
      {
         get => _Minimum;
         // Each setter goes through MutateAndNotify with RaisePropertyChanged, so listeners are
         // told of changes by property name.
         set => this.MutateAndNotify(ref _Minimum, value, RaisePropertyChanged, nameof(Minimum));
      }

      public double Likeliest
      {
         get => _Likeliest;
         set => this.MutateAndNotify(ref _Likeliest, value, RaisePropertyChanged, nameof(Likeliest));
      }

      public double Maximum
      {
         get => _Maximum;
         set => this.MutateAndNotify(ref _Maximum, value, RaisePropertyChanged, nameof(Maximum));
      }

      /// <summary>
      /// Base limits are applied first, then the three values are pulled inside them.
      /// </summary>
      public override void SetLimits(double newAbsoluteMinimum, double newAbsoluteMaximum)
      {
         base.SetLimits(newAbsoluteMinimum, newAbsoluteMaximum);

         // Each value is clamped on its own, so ordering between them is not restored. With limits
         // 0..10, (-2, 5, 14) becomes (0, 5, 10), but (12, 13, 15) collapses to (10, 10, 10),
         // which Validate then reports as equal limits.
         if (Minimum < newAbsoluteMinimum) Minimum = newAbsoluteMinimum;
         if (Likeliest < newAbsoluteMinimum) Likeliest = newAbsoluteMinimum;
         if (Maximum < newAbsoluteMinimum) Maximum = newAbsoluteMinimum;
         if (Minimum > newAbsoluteMaximum) Minimum = newAbsoluteMaximum;
         if (Likeliest > newAbsoluteMaximum) Likeliest = newAbsoluteMaximum;
         if (Maximum > newAbsoluteMaximum) Maximum = newAbsoluteMaximum;
      }

      public override ValidationResult Validate()
      {
         var messages = new List<string>();

         // The optional Validator is applied to each of the three values, so one failing rule can
         // add the same message up to three times.
         if (Validator != null)
         {
            foreach (var value in new[] { Minimum, Likeliest, Maximum })
            {
               var result = Validator(value);
               if (!result.Success) messages.Add(result.Message);
            }
         }

         // One message covers all three values, however many of them are out of range.
         if (Minimum < AbsoluteMinimum || Likeliest < AbsoluteMinimum || Maximum < AbsoluteMinimum)
         {
            messages.Add(String.Format("Must be ≥ {0}", AbsoluteMinimum));
         }

         if (Minimum > AbsoluteMaximum || Likeliest > AbsoluteMaximum || Maximum > AbsoluteMaximum)
         {
            messages.Add(String.Format("Must be ≤ {0}", AbsoluteMaximum));
         }

         // Only the first matching order problem is reported: (5, 7, 3) gives only the switched
         // message, even though the likeliest value is also outside.
         if (Minimum > Maximum)
         {
            messages.Add("The limits appear to be switched.");
         }
         else if (Minimum == Maximum)
         {
            messages.Add("The limits cannot be equal.");
         }
         else if (Likeliest < Minimum || Likeliest > Maximum)
         {
            messages.Add("The likeliest value must lie between the minimum and the maximum.");
         }

         return messages.ToValidationResult();
      }
   }
}
