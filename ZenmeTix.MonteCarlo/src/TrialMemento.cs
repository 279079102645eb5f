/*
 * Two trial recorders for a tracked property, one holding JSON strings and one byte arrays, each
 * with a MemorizeCurrentState method.
 */
using ZenmeTix.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ZenmeTix.MonteCarlo
{
	public interface IJsonTrialMemento
	{
		ITrackedProperty Property { get; }
		IList<string> JsonTrialData { get; }

		void MemorizeCurrentState();
	}

	public interface IBsonEncodedTrialMemento
	{
		ITrackedProperty Property { get; }
		IList<byte[]> EncodedTrialData { get; }

		void MemorizeCurrentState();
	}
}
