/*
 * Defines a closed set of named act-out kinds as static instances, each carrying the queue it
 * belongs to, an optional data type and eight behaviour flags. Only the private constructor
 * creates instances, so the list below is the whole set; the name string goes to the CustomEnum
 * base. Other code reads the public readonly fields to decide how an act-out of each kind is
 * queued, shown and cleared.
 */
using UnityEngine;
using Assets.Code.Data;
using Assets.Code.Resource;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Newtonsoft.Json;

namespace Assets.Code.ActOut
{
    public class ActOutType : CustomEnum<ActOutType>
    { 
        /// <summary>
        /// SKILL_BEFORE is the only kind that clears skill potential results and the only one with
        /// its effect hidden.
        /// </summary>
        [StaticInitializer]
        public static readonly ActOutType SKILL_BEFORE = new ActOutType("skill_before", ActOutQueueType.COMBAT, ActOutDataType.SKILL, isImmediate: true, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: true, isEquipActOutSkill: false, canZoomIn: false, isEffectHidden: true);
        public static readonly ActOutType SKILL_AFTER = new ActOutType("skill_after", ActOutQueueType.COMBAT, ActOutDataType.SKILL, isImmediate: false, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: true, isEffectHidden: false);
        /// <summary>
        /// SKILL_BLOCK is the only kind that clears the skill selection.
        /// </summary>
        public static readonly ActOutType SKILL_BLOCK = new ActOutType("skill_block", ActOutQueueType.COMBAT, ActOutDataType.SKILL, isImmediate: true, isClearedOnSelect: true, isClearSkillSelection: true, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: true, isEffectHidden: false);
        /// <summary>
        /// SKILL_ADDITIONAL is the only kind with the equip-act-out-skill flag set.
        /// </summary>
        public static readonly ActOutType SKILL_ADDITIONAL = new ActOutType("skill_additional", ActOutQueueType.COMBAT, ActOutDataType.SKILL, isImmediate: true, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: true, canZoomIn: false, isEffectHidden: false);
        /// <summary>
        /// START_TURN and BANTER pass null for the data type, so code reading m_ActOutDataType must
        /// handle null for these two.
        /// </summary>
        public static readonly ActOutType START_TURN = new ActOutType("start_turn", ActOutQueueType.COMBAT, null, isImmediate: false, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: true, isEffectHidden: false);
        /// <summary>
        /// BANTER is the only kind not cleared on select, and the only one on the BANTER queue.
        /// </summary>
        public static readonly ActOutType BANTER = new ActOutType("banter", ActOutQueueType.BANTER, null, isImmediate: false, isClearedOnSelect: false, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: false, isEffectHidden: false);
        /// <summary>
        /// STORY_CHOICE and REST_ITEM_BLOCK each sit alone on their own queue, STORY and INN, and
        /// both are immediate.
        /// </summary>
        public static readonly ActOutType STORY_CHOICE = new ActOutType("story_choice", ActOutQueueType.STORY, ActOutDataType.STORY_CHOICE, isImmediate: true, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: false, isEffectHidden: false);
        public static readonly ActOutType REST_ITEM_BLOCK = new ActOutType("rest_item_block", ActOutQueueType.INN, ActOutDataType.REST_ITEM, isImmediate: true, isClearedOnSelect: true, isClearSkillSelection: false, isClearSkillPotentialResults: false, isEquipActOutSkill: false, canZoomIn: false, isEffectHidden: false);
#pragma warning restore 0414

        public readonly ActOutDataType m_ActOutDataType;
        public readonly bool m_IsImmediate;
        public readonly bool m_IsClearedOnSelect;
        public readonly bool m_IsClearSkillSelection;
        public readonly bool m_IsClearSkillPotentialResults;
        public readonly bool m_IsEquipActOutSkill;
        public readonly bool m_CanZoomIn;
        public readonly bool m_IsEffectHidden;
        /// <summary>
        /// The COUNT initializer never survives, because the constructor, the only way to create an
        /// instance, always overwrites it.
        /// </summary>
        public readonly ActOutQueueType m_ActOutQueueType = ActOutQueueType.COUNT;

        /// <summary>
        /// Private so no kinds can be added outside this class; every flag is a required argument,
        /// so each instance states all eight explicitly.
        /// </summary>
        private ActOutType(
            string          name,
            ActOutQueueType actOutQueueType,
            ActOutDataType  actOutDataType,
            bool            isImmediate,
            bool            isClearedOnSelect,
            bool            isClearSkillSelection,
            bool            isClearSkillPotentialResults,
            bool            isEquipActOutSkill,
            bool            canZoomIn,
            bool            isEffectHidden
        )
        : base(name)
        {
            m_ActOutQueueType             = actOutQueueType;
            m_ActOutDataType              = actOutDataType;
            m_IsImmediate                 = isImmediate;
            m_IsClearedOnSelect           = isClearedOnSelect;
            m_IsClearSkillSelection       = isClearSkillSelection;
            m_IsClearSkillPotentialResults = isClearSkillPotentialResults;
            m_IsEquipActOutSkill          = isEquipActOutSkill;
            m_CanZoomIn                   = canZoomIn;
            m_IsEffectHidden              = isEffectHidden;
        }
    }
}
