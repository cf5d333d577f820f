using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
	[RequireComponent(typeof(Animator))]
	public class IndicatorAnimatorBhv : MonoBehaviour
	{
		[SerializeField]
		[Tooltip("Name of trigger for playing sheen animation")]
		private string m_SheenTriggerName = "Sheen";
		[SerializeField]
		private string m_SelectedBoolName = "Selected";

		private Animator m_MyAnimator;
		/// <summary>
		/// Fetched lazily because Unity also calls Reset by name in the editor, before anything
		/// else has set up.
		/// </summary>
		private Animator MyAnimator
		{
			get
			{
				if (m_MyAnimator == null)
				{
					m_MyAnimator = GetComponent<Animator>();
				}
				return m_MyAnimator;
			}
		}

		/// <summary>
		/// Clears pending triggers and rebinds to the default state, so a queued sheen doesn't play
		/// later.
		/// </summary>
		public void Reset()
		{
			AnimatorUtils.ResetAllTriggers(MyAnimator);
			MyAnimator.Rebind();
			// We call an update so the graphic doesn't look the wrong color for one frame because it needs to waitforr the next Update to happen (based on the Animator rebind)
			// We need to check if the Animator is enalbed so that we don't cause an error because trying to update a deactivatesd animator
			if (MyAnimator.isActiveAndEnabled)
			{
				MyAnimator.Update(0);
			}
		}

		public void PlaySheen()
		{
			MyAnimator.SetTrigger(m_SheenTriggerName);
		}

		public void OnSelected()
		{
			MyAnimator.SetBool(m_SelectedBoolName, true);
		}

		public void OnDeselected()
		{
			MyAnimator.SetBool(m_SelectedBoolName, false);
		}

		private void OnDisable()
		{
			// Resetting on disable means the indicator comes back in its default state.
			Reset();
		}
	}
}
