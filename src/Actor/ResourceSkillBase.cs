/*
 * Abstract ScriptableObject base for skill resources. Each skill gets ids taken from its asset
 * name unless overridden, an audio id that may come from another skill, and UI and sound settings.
 * Subclasses fill in ZoomIn, HitTriggerOverride and an optional director binding step.
 */
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Actor
{
    public abstract class ResourceSkillBase : ScriptableObject
    {
        [Header("Specification")]
        [SerializeField, Tooltip("Override which CSV SKill Data is used instead of the name of this asset")]
        private string m_DataSkillIdOverride;

        [SerializeField]
        private string m_SelectSkillIdOverride = "";

        public bool m_ShowName = true;
        [Header("UI")]
        public Sprite m_SkillSprite;
        public bool m_forcePositiveModifier;

        [Header("Audio")]
        [SerializeField, Tooltip("If this skill has the same SFX as another one, then this points to the other skill resource. Used with combat items, elite actors, final boss spectres, and hero paths.")]
        private ResourceSkillBase m_OverrideSfxSkill;
        
        [SerializeField, Tooltip("Overrides the skill use SFX (intended for body boss hero Exultation).")]
        public EventReference m_UseSfxOverrideEventRef;

        public bool HasOverrideSfxSkill => m_OverrideSfxSkill != null; 

        public bool ForcePositiveModifier => m_forcePositiveModifier;

        /// <summary>
        /// Returns the override when it is non-null and non-empty, else the given id: an asset
        /// named "smite" with override "" yields "smite", and with "smite_alt" yields "smite_alt".
        /// </summary>
        private string GetIdFromOverride(string id, string idOverride)
        {
            string ret = id;
            if(!string.IsNullOrEmpty(idOverride))
            {
                ret = idOverride;
            }

            return ret;
        }
        public string GetSkillId()
        {
            return GetIdFromOverride(name, m_DataSkillIdOverride);
        }

        public string GetSelectSkillId()
        {
            return GetIdFromOverride(name, m_SelectSkillIdOverride);
        }

        public string GetAudioId()
        {
            // Only one level is followed: the other skill's asset name is used as is, without
            // looking at that skill's own override.
            if(m_OverrideSfxSkill != null)
            {
                return m_OverrideSfxSkill.name;
            }
            else
            {
                return name;
            }
        }

        public abstract bool ZoomIn { get; }
        public abstract string HitTriggerOverride { get; }

        /// <summary>
        /// Does nothing by default; subclasses override it to bind timeline references.
        /// </summary>
        public virtual void UpdateArenaDirectorBindings(PlayableDirector director)
        {
        }
    }
}
