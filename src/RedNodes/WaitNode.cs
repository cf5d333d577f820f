/*
 * A node that finishes once its accumulated update time reaches m_time seconds. ResetNode sets
 * that accumulated time back to zero.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Math;
using Assets.Code.RedNodes.Attributes;
using UnityEngine;

namespace Assets.Code.RedNodes {
	[RedNode("#698bcb", RedNodeGraphType.STORY, RedNodeGraphType.BANTER)]
	public class WaitNode : RedNode {
		[SerializeField]
		private float m_time;
		private float m_currentTime = 0;

		public override float UpdateNode(float elapsedTime) {
			m_currentTime += elapsedTime;
			// Returns only the overshoot past m_time, capped at this frame's time. With m_time 2,
			// an accumulated 1.5 plus 1 gives 2.5 and a return of 0.5; before the target is
			// reached the result clamps to 0.
			return MathUtils.ClampCopy<float>(m_currentTime - m_time, 0f, elapsedTime);
		}

		public override bool IsFinished() {
			return m_currentTime >= m_time;
		}

		public override void ResetNode() {
			m_currentTime = 0f;
		}
	}
}
