/*
 * Switches the Volume's post-processing profile to match combat conditions. Before each skill
 * presentation and on each combat presentation state change, it feeds the skills or the new state
 * into a CombatConditional built over the serialized mappings, then assigns the profile it
 * evaluates to. The other skill hooks do nothing.
 */
using System;
using System.Collections.Generic;
using Assets.Code.CommonLogic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Combat.Presentation
{
	[RequireComponent(typeof(Volume))]
	public class ConditionalVolumeBhv : MonoBehaviour, IOnSkillPresentation, IOnCombatPresentationStateChange
	{
		[Serializable]
		public class ConditionalVolumeProfile : ConditionalMapping<VolumeProfile>
		{
		}

		private CombatConditional<VolumeProfile> m_VolumeConditions = null;
		private Volume m_Volume = null;

		/// <summary>
		/// Built once, on first use, from the ParametersBhv found on this object or a parent and
		/// the serialized mapping list.
		/// </summary>
		private CombatConditional<VolumeProfile> VolumeConditions
		{
			get
			{
				if (m_VolumeConditions == null)
				{
					ParametersBhv parameter = GetComponentInParent<ParametersBhv>();
					m_VolumeConditions = new CombatConditional<VolumeProfile>(parameter,  m_ConditionalVolumeProfiles);
				}
				return m_VolumeConditions;
			}
		}

		private Volume Volume
		{
			get
			{
				if (m_Volume == null)
				{
					m_Volume = GetComponent<Volume>();
				}
				return m_Volume;
			}
		}

		[SerializeField] private List<ConditionalVolumeProfile> m_ConditionalVolumeProfiles;

		public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentations)
		{
			VolumeConditions.SetSkillResults(skillPresentations);
			// The profile is re-evaluated after every input change, so skill results and
			// presentation state both feed the same evaluation.
			Volume.profile = VolumeConditions.Evaluate();
			return null;
		}

		public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation)
		{}

		public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentations)
		{
			return null;
		}

		public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
		{
			// Only the state is updated here; the skill results stay as last set before a skill
			// presentation.
			VolumeConditions.SetCombatPresentationState(enterState);
			Volume.profile = VolumeConditions.Evaluate();
		}
	}
}
