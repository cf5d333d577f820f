/*
 * Switches child rigidbodies between kinematic and simulated as game modes begin. Only bodies that
 * start out non-kinematic are affected. On each mode entry the serialized flag mask is tested
 * against the entering mode's flag: a match leaves the bodies simulated, and any other mode makes
 * them kinematic.
 */
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Game.Physics
{
	[AddComponentMenu("TalbeVik/Gameplay/Physics By Mode")]
	public class PhysicsByModeBhv : MonoBehaviour, IGameModeEnterStart
	{
		[SerializeField, Flag(typeof(GameModeType))]
		int m_ActiveGameModeMask;
		
		private List<Rigidbody> m_KinematicRigidBodies = null;

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			// For example, a mask of 0b0101 and an entering flag of 0b0100 give a nonzero AND, so
			// enable is true and isKinematic is set to false.
			bool enable = (m_ActiveGameModeMask & enteringGameMode.m_flag) != 0;
			SetKinematicRigidBodiesEnabled(!enable);
		}

		/// <summary>
		/// The parameter is written to isKinematic, so true takes the bodies out of simulation.
		/// </summary>
		private void SetKinematicRigidBodiesEnabled(bool enabled)
		{
			foreach(Rigidbody rigidbody in KinematicRigidBodies)
			{
				rigidbody.isKinematic = enabled;
			}
		}

		public List<Rigidbody> KinematicRigidBodies
		{
			get
			{
				// The list is built once, on first use, and includes inactive children. It holds
				// only bodies that are non-kinematic at that moment, and it is never rebuilt, so
				// bodies added later are never toggled.
				if(m_KinematicRigidBodies == null)
				{
					Rigidbody[] rigidBodies = GetComponentsInChildren<Rigidbody>(true);

					m_KinematicRigidBodies = new List<Rigidbody>(rigidBodies.Length);

					foreach(Rigidbody rigidBody in rigidBodies)
					{
						if(!rigidBody.isKinematic)
						{
							m_KinematicRigidBodies.Add(rigidBody);
						}
					}
				}

				return m_KinematicRigidBodies;
			}
		}
	}
}
