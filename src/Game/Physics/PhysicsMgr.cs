/*
 * Singleton that turns Unity's automatic physics simulation on when driving mode starts entering
 * and off once driving mode has finished exiting. Every other mode leaves the setting as it is.
 */
using LoadingSequencer.Src;
using UnityEngine;

namespace Assets.Code.Game.Physics
{
	public class PhysicsMgr : Code.Utils.SingletonMonoBehaviour<PhysicsMgr>, IGameModeEnterStart, IGameModeExitComplete
	{
		[SystemStart(null)]
		protected override void Initialize()
		{
			base.Initialize();
		}

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if(enteringGameMode == GameModeType.DRIVING)
			{
				UnityEngine.Physics.autoSimulation = true;
			}
		}

		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if(exitingGameMode == GameModeType.DRIVING)
			{
				UnityEngine.Physics.autoSimulation = false;
			}
		}
	}
}
