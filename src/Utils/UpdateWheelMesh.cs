/*
 * Each physics step copies a WheelCollider's world pose onto this object and sets the collider's
 * brake torque from how far it moved since the last step.
 */
using UnityEngine;
using Assets.Code.Math;

namespace Assets.Code.Utils
{
	public class UpdateWheelMesh : MonoBehaviour
	{
		[SerializeField] WheelCollider m_collider;
		[SerializeField] float m_putOnBreaksDist = 0.01f;
		Vector3 m_prevPos;
		float m_putOnBreaksDistSqrd;

		void Start()
		{
			m_putOnBreaksDistSqrd = m_putOnBreaksDist.Squared();

			if (m_collider == null)
			{
				m_collider = GetComponent<WheelCollider>();
			}
			if (m_collider != null)
			{
				m_prevPos = m_collider.transform.position;
			}
		}

		void FixedUpdate()
		{
			if (m_collider != null)
			{
				Vector3 position;
				Quaternion rotation;
				m_collider.GetWorldPose(out position, out rotation);
				transform.position = position;
				transform.rotation = rotation;
				// The squared displacement is divided by the step time and checked against the
				// squared threshold, which is 0.0001 by default. For example, moving 0.001 over a
				// 0.02 s step gives 0.000001 / 0.02 = 0.00005.
				if (((m_collider.transform.position - m_prevPos).sqrMagnitude / Time.fixedDeltaTime).IsEpsilonZero(m_putOnBreaksDistSqrd))
				{
					m_collider.brakeTorque = 10000;
				}
				else
				{
					m_collider.brakeTorque = 0;
				}
				m_prevPos = m_collider.transform.position;
			}
		}
	}
}
