/*
 * Names a tracked property by owner instance, selecting expression and type; the generic form
 * retypes Instance.
 */
using ZenmeTix.Utility;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ZenmeTix.MonteCarlo
{
	public interface ITrackedProperty
	{
		object Instance { get; }
		Expression PropertyExpression { get; }
		Type Type { get; }
	}

	public interface ITrackedProperty<T> : ITrackedProperty
	{
		new T Instance { get; }
	}
}
