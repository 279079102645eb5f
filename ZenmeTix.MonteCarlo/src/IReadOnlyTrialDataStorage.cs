using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// Read access to the stored trial values, which are kept in memory and have to be disposed.
	/// </summary>
	public interface IReadOnlyTrialDataStorage : IDisposable
	{
		/// <summary>The number of trials that this storage mechanism has in memory</summary>
		int TrialCount { get; }
		/// <summary>The number of properties that this storage mechanism has in memory</summary>
		int PropertyCount { get; }
		DateTime CreationTime { get; }
		JsonSerializerSettings SerializerSettings { get; set; }
		/// <summary>
		/// Returns the values recorded for one property of one instance, one entry per trial.
		/// </summary>
		IReadOnlyList<TProperty> GetTrialData<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression) where TInstance : class;
		IReadOnlyList<object> GetTrialData<TInstance>(TInstance instance, Expression propertyExpression) where TInstance : class;
	}
}
