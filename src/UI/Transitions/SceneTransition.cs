/*
 * Pairs an exit TransitionType with an enter TransitionType for a scene change and provides named
 * presets as shared static instances. The fields are readonly, so a preset cannot change after
 * creation. SceneTransitionDefinition separately holds two playable assets, one for going to black
 * and one for coming back from black.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.UI.Transitions
{
	public class SceneTransition
	{
		/// <summary>
		/// Transition played when leaving the current scene.
		/// </summary>
		public readonly TransitionType m_exitTransition;

		/// <summary>
		/// Transition played when entering the next scene.
		/// </summary>
		public readonly TransitionType m_enterTransition;

		public static readonly SceneTransition SKIP = new SceneTransition(TransitionType.SKIP, TransitionType.SKIP);

		public static readonly SceneTransition FADE_IN_AND_OUT = new SceneTransition(TransitionType.FADE, TransitionType.FADE);

		/// <summary>
		/// GAME_START and FULL_MANUAL hold the same pair but are separate objects, so a reference
		/// comparison tells them apart.
		/// </summary>
		public static readonly SceneTransition GAME_START = new SceneTransition(TransitionType.MANUAL, TransitionType.MANUAL);

		public static readonly SceneTransition WIPE_TO_LEFT = new SceneTransition(TransitionType.LEFT_TO_RIGHT, TransitionType.LEFT_TO_RIGHT);

		public static readonly SceneTransition WIPE_TO_RIGHT = new SceneTransition(TransitionType.RIGHT_TO_LEFT, TransitionType.RIGHT_TO_LEFT);

		public static readonly SceneTransition WIPE_TO_TOP = new SceneTransition(TransitionType.TOP_TO_BOTTOM, TransitionType.TOP_TO_BOTTOM);

		public static readonly SceneTransition WIPE_TO_BOTTOM = new SceneTransition(TransitionType.BOTTOM_TO_TOP, TransitionType.BOTTOM_TO_TOP);

		/// <summary>
		/// The TILT presets use opposite directions for exit and enter; e.g. this one exits
		/// BOTTOM_TO_TOP and enters TOP_TO_BOTTOM.
		/// </summary>
		public static readonly SceneTransition TILT_TO_BOTTOM_AND_BACK = new SceneTransition(TransitionType.BOTTOM_TO_TOP, TransitionType.TOP_TO_BOTTOM);

		public static readonly SceneTransition TILT_TO_TOP_AND_BACK = new SceneTransition(TransitionType.TOP_TO_BOTTOM, TransitionType.BOTTOM_TO_TOP);

		public static readonly SceneTransition TILT_TO_LEFT_AND_BACK = new SceneTransition(TransitionType.LEFT_TO_RIGHT, TransitionType.RIGHT_TO_LEFT);

		public static readonly SceneTransition TILT_TO_RIGHT_AND_BACK = new SceneTransition(TransitionType.RIGHT_TO_LEFT, TransitionType.LEFT_TO_RIGHT);

		/// <summary>
		/// SKIP as the enter half means only the exit transition has a direction here.
		/// </summary>
		public static readonly SceneTransition GO_TO_COMBAT = new SceneTransition(TransitionType.TOP_TO_BOTTOM, TransitionType.SKIP);

		public static readonly SceneTransition GO_TO_RESULTS = new SceneTransition(TransitionType.RIGHT_TO_LEFT, TransitionType.SKIP);

		/// <summary>
		/// Same pair as WIPE_TO_TOP, but a distinct instance.
		/// </summary>
		public static readonly SceneTransition GAME_OVER = new SceneTransition(TransitionType.TOP_TO_BOTTOM, TransitionType.TOP_TO_BOTTOM);

		public static readonly SceneTransition GO_TO_MAIN_MENU = new SceneTransition(TransitionType.BOTTOM_TO_TOP, TransitionType.MANUAL);

		public static readonly SceneTransition FULL_MANUAL = new SceneTransition(TransitionType.MANUAL, TransitionType.MANUAL);

		public SceneTransition(TransitionType exit, TransitionType enter)
		{
			m_exitTransition = exit;
			m_enterTransition = enter;
		}
	}

	/// <summary>
	/// Serializable so it can be edited as a field inside another serialized object.
	/// </summary>
	[System.Serializable]
	public class SceneTransitionDefinition
	{
		[SerializeField]
		public PlayableAsset m_toBlack;

		[SerializeField]
		public PlayableAsset m_fromBlack;
	}
}
