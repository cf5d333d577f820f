/*
 * Singleton whose public methods clear Unity's developer console or hide it, for use by UI
 * buttons. The Initialize and MonoUpdate overrides only call the base behaviour.
 */
using Assets.Code.Events;
using Assets.Code.Utils;

using LoadingSequencer.Src;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class DebugDevConsoleBhv : SingletonMonoBehaviour<DebugDevConsoleBhv>
	{
		[SerializeField] private Button m_clearDevConsoleButton;
		[SerializeField] private Button m_closeDevConsoleButton;

		private bool m_buttonsActive;

		//Methods
		[SystemStart]
		[RunInMainThread]
		protected override void Initialize()
		{
			base.Initialize();
		}

		protected override void MonoUpdate()
		{
			base.MonoUpdate();
		}

		public void ClearDevConsole()
		{
			UnityEngine.Debug.ClearDeveloperConsole();
		}

		public void CloseDevConsole()
		{
			UnityEngine.Debug.developerConsoleVisible = false;
		}
	}
}
