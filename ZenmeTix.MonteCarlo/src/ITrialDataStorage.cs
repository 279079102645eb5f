/*
 * Contract for recording values of registered instance properties across trials: properties are
 * registered by expression, optionally with a capacity, StoreCurrent records their current values,
 * Reset, Remove and Clear manage what is held, and StateChanged publishes state changes.
 */
using System;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
   public interface ITrialDataStorage : IReadOnlyTrialDataStorage, IDisposable
   {
      void Register<TInstance>(TInstance instance, Expression propertyExpression, int? capacity = null)
         where TInstance : class;

      void Register<TInstance, TProperty>(TInstance instance,
         Expression<Func<TInstance, TProperty>> propertyExpression, int? capacity = null)
         where TInstance : class;

      void StoreCurrent();

      void Reset();

      void Remove<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression)
         where TInstance : class;

      void Remove<TInstance>(TInstance instance, Expression propertyExpression) where TInstance : class;

      void Clear();

      IObservable<TrialDataStorageState> StateChanged { get; }
   }
}
