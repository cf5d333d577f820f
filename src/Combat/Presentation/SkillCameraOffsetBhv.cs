/*
 * Places and rotates its own transform for a skill camera shot, based on the performer, the
 * targets and their art sizes. SetOffsetByActors picks an AdjustmentType and counts the targets,
 * then passes both to ApplySettings. ApplySettings chooses an OffsetPositions entry by target
 * count, clamped to the last entry, and applies that entry's position and rotation. OnValidate
 * makes sure at least five entries exist, and copies the two hidden Vector3 fields into entry 1
 * when they are nonzero.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Combat.Presentation
{
	public class SkillCameraOffsetBhv : MonoBehaviour
	{
		/// <summary>
		/// Shot category chosen from the art sizes of the performer and the targets.
		/// </summary>
		public enum AdjustmentType
		{
			Medium,
			LargeTarget,
			LargePerformer,
			ShortTarget,
		}
		
		/// <summary>
		/// Settings for one target count. Each Vector4 holds a position in xyz and a team spacing
		/// in w.
		/// </summary>
		[System.Serializable]
		public class OffsetPositions
		{
			// Vector4 is used to store the position and team spacing
			[SerializeField] public UnityEngine.Vector4 m_MediumActorPosition;
			/// <summary>
			/// FormerlySerializedAs also loads data saved under the name m_LargeActorPosition.
			/// </summary>
			[SerializeField] [FormerlySerializedAs("m_LargeActorPosition")] public UnityEngine.Vector4 m_LargeTargetPosition;
			[SerializeField] public UnityEngine.Vector4 m_LargePerformerPosition;
			
			// Short Target Things
			[SerializeField] public UnityEngine.Vector4 m_ShortTargetPosition;
			/// <summary>
			/// Euler angles, applied only for ShortTarget shots.
			/// </summary>
			[SerializeField] public UnityEngine.Vector3 m_ShortTargetRotation;
			
			public UnityEngine.Vector3 GetPosition(AdjustmentType adjustmentType)
			{
				switch (adjustmentType)
				{
					case AdjustmentType.Medium:
						return m_MediumActorPosition.ToVector3();
					case AdjustmentType.LargeTarget:
						return m_LargeTargetPosition.ToVector3();
					case AdjustmentType.LargePerformer:
						return m_LargePerformerPosition.ToVector3();
					case AdjustmentType.ShortTarget:
						return m_ShortTargetPosition.ToVector3();
				}

				// Reached only for values outside the four named cases.
				return UnityEngine.Vector3.zero;
			}
			
			public UnityEngine.Quaternion GetRotation(AdjustmentType adjustmentType)
			{
				// Every case except ShortTarget uses no rotation.
				if (adjustmentType == AdjustmentType.ShortTarget)
				{
					return UnityEngine.Quaternion.Euler(m_ShortTargetRotation);
				}
				return UnityEngine.Quaternion.identity;
			}

			public float GetTeamSpacing(AdjustmentType adjustmentType)
			{
				switch (adjustmentType)
				{
					case AdjustmentType.Medium:
						return m_MediumActorPosition.w;
					case AdjustmentType.LargeTarget:
						return m_LargeTargetPosition.w;
					case AdjustmentType.LargePerformer:
						return m_LargePerformerPosition.w;
					case AdjustmentType.ShortTarget:
						return m_ShortTargetPosition.w;
				}

				return 0f;
			}
		}
		
		/// <summary>
		/// Indexed by target count, so entry n holds the settings for n targets.
		/// </summary>
		[SerializeField] 
		private List<OffsetPositions> m_OffsetsPerTarget = new List<OffsetPositions>(5);
		
		[SerializeField, HideInInspector]
		private UnityEngine.Vector3 m_MediumActorPosition;
		[SerializeField, HideInInspector]
		private UnityEngine.Vector3 m_LargeActorPosition;
		
		[SerializeField, Tooltip("If false we count multi-slot as 1 target")] 
		private bool m_CountMultiSlotAsMultipleTargets;
		
		private int m_LastNumTargets = -1;
		private AdjustmentType m_LastAdjustmentType;

		private UnityEngine.GameObject[] m_ZoomInSpacingGameObjects;
		
		private void OnDisable()
		{
			SetZoomInSpacing(0f);
		}

		public void SetOffsetByActors(CombatActorBhv performer, IReadOnlyList<CombatActorBhv> targets)
		{
			var adjustmentType = AdjustmentType.Medium;
			// A null performer returns without changing anything.
			if (performer == null) return;
			
			var numTargets = 0;
			// A large performer always uses the LargePerformer offsets. Each non-null target other
			// than the performer counts as one, whatever its size.
			if (performer.ActorArtSize == Actor.ActorArtSize.Large)
			{
				adjustmentType = AdjustmentType.LargePerformer;
				
				foreach(var target in targets)
				{
					if (target == null) continue;
					if (target == performer) continue;

					numTargets++;
				}
			}
			else
			{
				var hasLarge = false;
				var hasShort = false;
				
				foreach(var target in targets)
				{
					if (target == null) continue;
					if (target == performer) continue;

					// Sizes other than Short and Large leave both flags unset.
					switch (target.ActorArtSize)
					{
						case Actor.ActorArtSize.Short:
							hasShort = true;
							break;
						case Actor.ActorArtSize.Large:
							hasLarge = true;
							break;
					}
					// targets.Count includes nulls and the performer. Example: one target of Size
					// 2 counts 1, or 2 with the flag set, while targets of Size 2 and 1 together
					// count 3.
					if (m_CountMultiSlotAsMultipleTargets || targets.Count > 1)
					{
						numTargets += target.Size;
					}
					else
					{
						numTargets += 1;
					}
				}
				
				// Short targets take precedence over large ones when both are present.
				if (hasShort)
				{
					adjustmentType = AdjustmentType.ShortTarget;
				}
				else if (hasLarge)
				{
					adjustmentType = AdjustmentType.LargeTarget;
				}
			}
			
			ApplySettings(numTargets, adjustmentType);
		}

		public void ApplySettings(int numTargets, AdjustmentType adjustmentType)
		{
			// Activating first reverses an earlier Disable.
			gameObject.SetActive(true);
			// Example: with five entries, seven targets use entry 4. An empty list gives index -1,
			// and the indexer then throws.
			numTargets = UnityEngine.Mathf.Min(m_OffsetsPerTarget.Count - 1, numTargets);
			
			var offsetPositions = m_OffsetsPerTarget[numTargets];
			transform.localPosition = offsetPositions.GetPosition(adjustmentType);
			transform.localRotation = offsetPositions.GetRotation(adjustmentType);
			SetZoomInSpacing(offsetPositions.GetTeamSpacing(adjustmentType));

			m_LastNumTargets = numTargets;
			m_LastAdjustmentType = adjustmentType;
		}

		public void Disable()
		{
			gameObject.SetActive(false);
		}

		private void SetZoomInSpacing(float spacing)
		{
		}

		private void OnValidate()
		{
			// A null or empty list is refilled with five default entries.
			if (m_OffsetsPerTarget == null || m_OffsetsPerTarget.Count == 0)
			{
				m_OffsetsPerTarget = new List<OffsetPositions>(5);
				for (var i = 0; i < 5; i++)
				{
					m_OffsetsPerTarget.Add(new OffsetPositions());
				}
			}

			// A nonzero hidden value is copied into entry 1 with zero spacing and then zeroed, so
			// the copy happens only once. This needs at least two entries.
			if (m_MediumActorPosition != UnityEngine.Vector3.zero)
			{
				m_OffsetsPerTarget[1].m_MediumActorPosition = new UnityEngine.Vector4(m_MediumActorPosition.x, m_MediumActorPosition.y, m_MediumActorPosition.z, 0f);
				m_MediumActorPosition = UnityEngine.Vector3.zero;
			}
			
			if (m_LargeActorPosition != UnityEngine.Vector3.zero)
			{
				m_OffsetsPerTarget[1].m_LargeTargetPosition = new UnityEngine.Vector4(m_LargeActorPosition.x, m_LargeActorPosition.y, m_LargeActorPosition.z, 0f);
				m_LargeActorPosition = UnityEngine.Vector3.zero;
			}
		}
	}
}
