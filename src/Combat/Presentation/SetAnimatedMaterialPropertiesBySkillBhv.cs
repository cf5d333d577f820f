/*
 * Puts every current actor that is not involved in a skill onto the target list of the sibling
 * AnimatedMaterialPropertiesBhv, for the length of the skill presentation. BeforeSkillPresentation
 * builds that list and AfterSkillPresentation clears it. Both return null, and
 * StartSkillPresentation does nothing.
 */
using System.Collections.Generic;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    [RequireComponent(typeof(AnimatedMaterialPropertiesBhv))]
    public class SetAnimatedMaterialPropertiesBySkillBhv : MonoBehaviour, IOnSkillPresentation
    {
        private AnimatedMaterialPropertiesBhv m_AnimatedMaterialPropertiesBhv;

        /// <summary>
        /// The sibling component is fetched on first use and cached. RequireComponent keeps it
        /// present on the object.
        /// </summary>
        private AnimatedMaterialPropertiesBhv AnimatedMaterialProperties
        {
            get
            {
                if (m_AnimatedMaterialPropertiesBhv == null)
                {
                    m_AnimatedMaterialPropertiesBhv = GetComponent<AnimatedMaterialPropertiesBhv>();
                }

                return m_AnimatedMaterialPropertiesBhv;
            }
        }
       
        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentations)
        {
            // The set is reused between presentations, so it is emptied first to keep the previous
            // skill's actors out.
            m_ActiveActorsHashSet.Clear();
            AnimatedMaterialProperties.ClearTargets();
            
            // The performer and the targets of every presentation in the batch count as involved.
            foreach (var skillPresentationData in skillPresentations)
            {
                foreach (var target in skillPresentationData.TargetActors)
                {
                    m_ActiveActorsHashSet.Add(target.GetActorGuid());
                }
                m_ActiveActorsHashSet.Add(skillPresentationData.PerformerGuid);
            }

            // Example: current actors 1, 2, 3 and 4, with performer 1 targeting 3, add 2 and 4 as
            // targets.
            var queryCurrentActors = UI.Queries.QueryCurrentActors.Trigger();
            foreach (var guid in queryCurrentActors.m_CurrentActorGuids)
            {
                if (m_ActiveActorsHashSet.Contains(guid)) continue;
                AnimatedMaterialProperties.AddTarget(guid);
            }

            return null;
        }
        
        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation)
        {
        }
        
        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentationData)
        {
            AnimatedMaterialProperties.ClearTargets();
            
            return null;
        }

        /// <summary>
        /// Reused buffer of involved actor GUIDs, valid only within one BeforeSkillPresentation
        /// call.
        /// </summary>
        private HashSet<uint> m_ActiveActorsHashSet = new();
    }
}
