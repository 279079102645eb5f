/*
 * Contract for the engine that runs trials: it reports state through a property and an observable,
 * runs registered calculations, can be locked, and reports failures as SimulationException
 * notifications.
 */
using System;
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
	public interface ISimulationEngine
	{
		int Trials { get; set; }
		SimulationState CurrentState { get; }
		IObservable<SimulationState> StateChanged { get; }

		IList<Action<SimulationState>> Calculations { get; }

		IObservable<bool> IsLockedChanged { get; }
		bool IsLocked { get; }

		void Lock();

		void Unlock();

		void Run();
		void SchedulePause();
		void RunAndPause(int trials = 0);
		void ScheduleReset();

		IObservable<SimulationException> ThrownExceptions { get; }
	}
}
