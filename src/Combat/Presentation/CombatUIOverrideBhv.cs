/*
 * Applies combat UI scale and offset overrides while this component is enabled, in edit mode too.
 * On enable, a coroutine waits for the CombatUiBhv and PopTextManager instances, then applies
 * scales and offsets. On disable, the scales are cleared and negated offsets are applied, guarded
 * by m_applied so undoing only follows a finished apply.
 */
using System;
using System.Collections;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
	[ExecuteInEditMode]
	public class CombatUIOverrideBhv : MonoBehaviour
	{
		[SerializeField] private Vector3 m_overrideScaleValue;
		[SerializeField] private Vector3 m_popTextOverrideScaleValue;
		[SerializeField] private Vector3 m_actorInfoYOffset;
		[SerializeField] private Vector3 m_actorIndicatorYOffset;
		private bool m_applied;

		private void OnEnable()
		{
			StartCoroutine(Setup());
		}

		private IEnumerator Setup()
		{
			// 5 * 60 * 10 = 3000 frames, one per yield; at 60 fps that is about 50 seconds.
			int TIMEOUT_IN_FRAMES = 5 * 60 * 10;
			int timeoutCounter = 0;
			while (
				!(CombatUiBhv.HasInstance(false)
				&& PopTextManager.HasInstance(false))
				)
			{
				// After 3000 waiting frames the exception ends the coroutine, so nothing is
				// applied and m_applied stays false.
				if (timeoutCounter++ >= TIMEOUT_IN_FRAMES)
				{
					throw new TimeoutException(
						"Timed out waiting for Instances:"
						+ "\n\t- CombatUiBhv:" + (CombatUiBhv.HasInstance(false) ? "ready" : "MISSING instance")
						+ " \n\t- PopTextManager: " + (PopTextManager.HasInstance(false) ? "ready" : "MISSING instance")
						+ " ");
				}

				yield return null;
			}

			CombatUiBhv.Instance.SetActorInfoOverrideScaleValue(m_overrideScaleValue);
			CombatUiBhv.Instance.ApplyActorIndicatorYOffset(m_actorIndicatorYOffset);
			CombatUiBhv.Instance.ApplyActorInfoYOffset(m_actorInfoYOffset);
			PopTextManager.Instance.SetTransformOverrideScale(m_popTextOverrideScaleValue);
			m_applied = true;
		}

		private void OnDisable()
		{
			// The offsets add to the current values, so undoing subtracts them. The flag stops
			// subtracting offsets that were never added. If CombatUiBhv is already gone, the flag
			// stays set.
			if (!m_applied || !CombatUiBhv.HasInstance(false))
				return;
			m_applied = false;

			CombatUiBhv.Instance.ClearActorInfoOverrideScaleValue();
			CombatUiBhv.Instance.ApplyActorIndicatorYOffset(-m_actorIndicatorYOffset);
			CombatUiBhv.Instance.ApplyActorInfoYOffset(-m_actorInfoYOffset);
			PopTextManager.Instance.ClearTransformOverrideScale();
		}
	}
}
