/*
 * Sets the game mode chosen in the inspector when a scene is booted directly, for debugging.
 * TrySetGameMode applies the mode only when the scene counts as the boot scene, scenes have loaded
 * and the installer flag is set, and it applies it at most once. OnScenesLoadedStart records the
 * scene flag and then tries.
 */
using Assets.Code.Debugging;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Debugging
{
	[ExecuteAlways]
	public class DebugLoader : MonoBehaviour, IScenesLoadedStart
	{
		#region inspector configured fields
		
		[SerializeField]
		[Tooltip("If GameMode cannot be determined by Scene name we will use this value instead")]
		private SelectionGameModeType m_GameModeType = new SelectionGameModeType(GameModeType.UNDETERMINED);

		#endregion

		private bool m_gameInstallerFinished;

		private bool m_scenesLoaded;

		private bool m_gameModeSet;

		/// <summary>
		/// The mode that TrySetGameMode switches to.
		/// </summary>
		public GameModeType gameModeType { get { return m_GameModeType.GetSelection(); } }

		public bool IsFinishedInstalling { get; private set; }

		//--------------------------------------------
		//-- Debug Check if scene is started directlty
		//--------------------------------------------
		protected virtual bool IsDebugBootUp
		{
			// True when no scene manager instance exists, when the starting scene name is empty,
			// or when that name equals this object's scene.
			get
			{
				var startingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.HasInstance() ? SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName : null;
				return string.IsNullOrEmpty(startingSceneName) || startingSceneName.Equals(gameObject.scene.name);
			}
		}

		#region public and private methods


		public void OnScenesLoadedStart()
		{
			m_scenesLoaded = true;
			TrySetGameMode();
		}

		/// <summary>
		/// Each early return leaves m_gameModeSet false, so a later call can still apply the mode
		/// once the missing condition holds.
		/// </summary>
		private void TrySetGameMode()
		{
			if(m_gameModeSet)
			{
				return;
			}

			if(!IsDebugBootUp)
			{
				return;
			}

			if(!m_scenesLoaded)
			{
				return;
			}

			if(!m_gameInstallerFinished)
			{
				return;
			}

			// Calls SetMode only when the mode differs, but sets the flag either way, so the check
			// is not repeated.
			if(GameModeMgr.CurrentMode != gameModeType)
			{
				Singleton<GameModeMgr>.Instance.SetMode(gameModeType);
			}

			m_gameModeSet = true;
		}
		#endregion
	}
}
