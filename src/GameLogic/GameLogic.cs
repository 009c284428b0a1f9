/*
 * Lazily creates the shared game state on the first update and forwards each update's time and
 * elapsed time to it.
 */
using Game.Engine;

namespace Game.GameLogic
{
	static class GameLogic
	{
		public static GameLogicState State;

		public static void Update(double time, double timeElaped)
		{
			if (State == null)
				State = new GameLogicState();

			State.Update(time, timeElaped);
		}
	}
}
