/*
 * Exposes three serialized wagon references through getters: a parent object for torch states, a
 * transform used as the body VFX spawn parent, and a rigidbody target for the road.
 * SerializedFieldValidationTest runs AssertReferenceHelper on the torch-states parent and the body
 * VFX parent.
 */
using Assets.Code.Tests;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
	public class WagonBhv : MonoBehaviour, IMonobehaviourValidationTest
	{
		[SerializeField] GameObject m_torchStatesParent;
		[SerializeField] Transform m_bodyVfxSpawnParent;
		[SerializeField] private Rigidbody m_roadRigidbodyTarget;

		public GameObject GetTorchStatesParent()
		{
			return m_torchStatesParent;
		}
		public Transform GetBodyVfxSpawnParent()
		{
			return m_bodyVfxSpawnParent;
		}

		public Rigidbody GetRoadRigidbodyTarget()
		{
			return m_roadRigidbodyTarget;
		}

		public void SerializedFieldValidationTest()
		{
			MonobehaviourTestHelpers.AssertReferenceHelper(this, m_torchStatesParent, nameof(m_torchStatesParent), false);
			MonobehaviourTestHelpers.AssertReferenceHelper(this, m_bodyVfxSpawnParent, nameof(m_bodyVfxSpawnParent), false);
		}
	}
}
