/*
 * Simulation lifecycle events, listed from initialization through trials to completion.
 */
namespace ZenmeTix.MonteCarlo
{
   public enum SimulationEvents
   {
      Initialized,
      BeginSimulation,
      BeginTrial,
      EndTrial,
      Paused,
      EndSimulation,
      Completed
   }
}
