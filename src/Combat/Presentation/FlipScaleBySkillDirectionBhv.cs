/*
 * Sets the sign of this transform's X scale from the direction a skill presentation faces. Before
 * a skill plays, the performer's team decides whether camera_zoom_in_direction on the parent
 * ParametersBhv is Right or Left; an act-out zoom-in skill in second place forces Right. Each
 * presentation state change reads that parameter again and reapplies the scale.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.CommonLogic;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    /// <summary>
    /// Causes a UI element's (or any Transform's) scale to invert based on the horizontal direction that the skill
    /// is facing.
    /// </summary>
    [AddComponentMenu("Blue Harbor/UI/Flip Scale By Skill Direction")]
    public class FlipScaleBySkillDirectionBhv : MonoBehaviour, IOnSkillPresentation, IOnCombatPresentationStateChange
    {
        private ParametersBhv m_ParametersBhv;

        /// <summary>
        /// Searches this object and its parents on first use and caches the result; while the
        /// result is null, each access searches again.
        /// </summary>
        private ParametersBhv ParametersBhv
        {
            get
            {
                if (m_ParametersBhv == null)
                {
                    m_ParametersBhv = GetComponentInParent<ParametersBhv>();
                }
                return m_ParametersBhv;
            }
        }

        [SerializeField]
        [Tooltip("Invert the X scale so that right is negative and left is positive")]
        private bool m_Invert;

        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentationData)
        {
            // Hero-team performers face Right and all others face Left; only the first entry's
            // performer is checked, so the list must hold at least one entry.
            bool isPlayerTeam = QueryActorTeamInfo.Trigger(skillPresentationData[0].PerformerGuid).m_TeamIndex == BattleTeams.HERO_TEAM_INDEX;
            if (skillPresentationData.Count > 1)
            {
                // An act-out zoom-in skill in the second entry forces Right, whatever team the
                // performer is on.
                if (skillPresentationData[1].SkillResource is ResourceZoomInSkill zis && zis.m_IsActOut)
                {
                    isPlayerTeam = true;
                }
            }

            ParametersBhv.SetParameter("camera_zoom_in_direction",
                isPlayerTeam ? DirectionParameter.Directions.Right : DirectionParameter.Directions.Left);

            UpdateFromParameters();
            return null;
        }

        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation) { }

        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentationData)
        {
            return null;
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            UpdateFromParameters();
        }

        private void UpdateFromParameters()
        {
            // A missing parameter, or one that is not a DirectionParameter, logs a warning and
            // leaves the scale as it is.
            DirectionParameter direction = ParametersBhv.GetParameter("camera_zoom_in_direction") as DirectionParameter;
            if(direction == null)
            {
                Debug.LogWarning("Unable to find CAMERA_ZOOM_IN_DIRECTION, VFX scale flip may be incorrect", this);
                return;
            }

            // Left gives -1, and anything else, None included, gives 1; with m_Invert set, Left
            // gives 1 and Right gives -1. Only X is replaced, while Y and Z keep their current
            // values.
            float xScale = (DirectionParameter.Directions)direction.GetValue() == DirectionParameter.Directions.Left ? -1f : 1f;
            if (m_Invert)
            {
                xScale *= -1f;
            }
            transform.localScale = new Vector3(xScale, transform.localScale.y, transform.localScale.z);
        }
    }
}
