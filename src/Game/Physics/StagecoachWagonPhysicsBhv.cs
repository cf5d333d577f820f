/*
 * Adds extra acceleration, downward by default, to the rigidbodies under this object on every
 * physics step, but only while the current game mode is driving.
 */
using UnityEngine;

namespace Assets.Code.Game.Physics
{
	public class StagecoachWagonPhysicsBhv : MonoBehaviour
	{
		[SerializeField] private Vector3 m_additionalGravity = new Vector3(0, -5.0f, 0);

		private Rigidbody[] m_rigidBodies;

		private void Awake()
		{
			// The bodies are collected once at Awake, and this overload of GetComponentsInChildren
			// skips inactive children, so bodies activated or added later get no extra force.
			m_rigidBodies = gameObject.GetComponentsInChildren<Rigidbody>();
		}

		private void FixedUpdate()
		{
			if(GameModeMgr.Instance.GetCurrentMode() != GameModeType.DRIVING)
			{
				return;
			}
			if(m_rigidBodies == null)
			{
				return;
			}

			for(int i = 0; i < m_rigidBodies.Length; ++i)
			{
				// Acceleration mode ignores mass, so with the default value every body gains the
				// same 5 units per second squared downward.
				m_rigidBodies[i].AddForce(m_additionalGravity, ForceMode.Acceleration);
			}
		}
	}
}
