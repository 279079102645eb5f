using System;
using System.Collections.Generic;
using ZenmeTix.Utility;
using Newtonsoft.Json;
using ZenmeTix.ReactiveList;

namespace ZenmeTix.MonteCarlo
{
	/// <summary>
	/// Ties the engine and the trial storage to the hooks that run around the trial loop.
	/// </summary>
	public interface ISimulator : System.ComponentModel.INotifyPropertyChanged
	{
		ISimulationEngine Engine { get; }
		ITrialDataStorage Storage { get; set; }
		/// <summary>Actions in this list are executed in the order that they are added before the simulation trials / iterations for loop is encountered.</summary>
		IList<Action<SimulationState>> PreRunActions { get; }
		/// <summary>Actions in this list are executed in the order that they are added after the simulation trials / iterations for loop is completed.</summary>
		IList<Action<SimulationState>> PostRunActions { get; }
		/// <summary>Actions in this list are executed in the order that they are added before each separate distilled simulation trial / iteration is begun.</summary>
		IList<Action<SimulationState>> PreTrialActions { get; }
		/// <summary>Actions in this list are executed in the order that they are added after each separate distilled simulation trial / iteration is completed.</summary>
		IList<Action<SimulationState>> PostTrialActions { get; }

		/// <summary>
		/// Samples the correlated variables and writes the results to them on each trial.
		/// </summary>
		IVariableSamplerAndUpdater VariablesAndCorrelations { get; }
	}
}
