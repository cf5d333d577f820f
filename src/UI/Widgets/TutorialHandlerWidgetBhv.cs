/*
 * Fires configured tutorial selection events when its screen starts opening or finishes closing.
 * Each trigger has its own bool flag, and the base screen hooks always run first.
 */
using Assets.Code.Tutorial;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public class TutorialHandlerWidgetBhv : UiScreenWidgetBhv
	{
		[SerializeField]
		private bool m_hasOnOpenTutorialType;
		[SerializeField]
		[Tooltip("Triggers a tutorial type when this screen opens.")]
		private SelectionTutorialType m_onOpenTutorialType;
		[SerializeField]
		private bool m_hasOnCloseTutorialType;
		[SerializeField]
		[Tooltip("Triggers a tutorial type when this screen closes.")]
		private SelectionTutorialType m_onCloseTutorialType;

		public override void OnScreenOpenStart()
		{
			// The base call adds the widget's listeners and broadcasts the focus toggle. It must
			// stay in place whether or not a tutorial fires.
			base.OnScreenOpenStart();
			if (m_hasOnOpenTutorialType)
			{
				Tutorial.Events.EventTutorialTypeTriggered.Trigger(m_onOpenTutorialType.GetSelection());
			}
		}

		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
			if (m_hasOnCloseTutorialType)
			{
				// This runs after the base close-start hook has already removed listeners, so only
				// the trigger itself happens here.
				Tutorial.Events.EventTutorialTypeTriggered.Trigger(m_onCloseTutorialType.GetSelection());
			}
		}
	}
}
