/*
 * Writes a value stored for one trial back into the object it was recorded from. The property
 * expression is rewritten into a chain of member accesses, and the stored state is assigned along
 * that chain. Both overloads return false instead of throwing, either on an index above TrialCount
 * or on any exception.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using ZenmeTix.Extensions;

namespace ZenmeTix.MonteCarlo
{
   public static class PropertyStateStorageExtensions
   {
      public static bool TryRestoreState<TInstance, TProperty>(this ITrialDataStorage storage, TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression, int index)
         where TInstance : class
      {
         if (index > storage.TrialCount) return false;

         try
         {
            var state = ITrialDataStorageExt.GetState(storage, instance, propertyExpression, index);
            var chain = Helpers.Reflection.Rewrite((Expression)propertyExpression).GetExpressionChain();

            return Helpers.Reflection.TrySetValueToPropertyChain(instance, chain, state, true);
         }
         catch (Exception)
         {
            return false;
         }
      }

      public static bool TryRestoreState(this ITrialDataStorage storage, ITrackedProperty trackedProperty, int index = 0)
      {
         if (index > storage.TrialCount) return false;

         try
         {
            var chain = Helpers.Reflection.Rewrite(trackedProperty.PropertyExpression).GetExpressionChain();
            var state = ITrialDataStorageExt.GetState(storage, trackedProperty, index);
            var propertyType = chain.LastOrDefault().Type;

            if (propertyType != state.GetType())
            {
               // A stored value of another type is converted first: a double 2.5 bound for an int
               // property becomes 2 under Convert's round-to-even rule. A null state makes GetType
               // throw, so the method returns false.
               return Helpers.Reflection.TrySetValueToPropertyChain<object>(trackedProperty.Instance, chain, Convert.ChangeType(state, propertyType), true);
            }

            return Helpers.Reflection.TrySetValueToPropertyChain<object>(trackedProperty.Instance, chain, state, true);
         }
         catch (Exception)
         {
            return false;
         }
      }
   }
}
