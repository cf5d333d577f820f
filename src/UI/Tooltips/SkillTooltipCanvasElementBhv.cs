/*
 * Canvas element that renders a skill's details: position groups, one result label per target type
 * spawned from an object pool, and a melee or ranged distance badge. SetSkill returns the labels
 * from the previous call to the pool, spawns new ones in result order, and forces one layout
 * rebuild. Spawned labels are tracked in a list so they can go back to the pool on the next
 * SetSkill and on destroy. Awake must run before any of this, because it initialises the position
 * UI and the pool.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    public class SkillTooltipCanvasElementBhv : TooltipCanvasElementBhv
    {
        public string SkillText
        {
            set
            {
                m_dataContextBhv.SetStringValue("skill_tooltip_text", value);
                // Switches the label container off and on and then forces a rebuild, so its layout
                // is recomputed after the text changes.
                m_skillTargetLabelPool.gameObject.SetActive(false);
                m_skillTargetLabelPool.gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_skillTargetLabelPool.transform.GetComponent<RectTransform>());
            }
        }

        protected override void Awake()
        {
            base.Awake();

            m_skillPositions.Init();
            m_skillTargetLabelPool.Init();
        }

        private void OnDestroy()
        {
            ClearCreatedSkillTargets();
        }
        public uint ActiveActorGuid
        {
            set
            {
            }
        }

        public void SetSkill(ActorDataSkill value, uint actorGuid)
        {
            m_skillPositions.PopulateSkillPositionGroups(value);

            ClearCreatedSkillTargets();
            // Labels are spawned while the container is inactive, and it is reactivated afterwards
            // for a single forced rebuild.
            m_skillTargetLabelPool.gameObject.SetActive(false);
            List<string> resultStrings = SkillDescription.GetResultStringsByTargetType(value, false, actorGuid);

            for (int i = 0; i < resultStrings.Count; i++)
            {
                var labelGO = m_skillTargetLabelPool.Spawn(m_skillTargetLabelPool.transform);
                labelGO.GetComponent<Code.Data.DataContextBhv>().SetStringValue("target_text", resultStrings[i]);
                labelGO.GetComponentInChildren<TextMeshProUGUI>().text = resultStrings[i];
                // Keeps the labels in result-string order even when the pool reuses an object from
                // elsewhere; for example, the third string goes to sibling index 2.
                labelGO.transform.SetSiblingIndex(i);
                m_skillTargetsCreated.Add(labelGO);
            }
            m_skillTargetLabelPool.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_skillTargetLabelPool.transform.GetComponent<RectTransform>());

            // Melee is checked first, so a skill tagged both melee and ranged shows the melee
            // badge, and a skill with neither tag hides it.
            if (ListUtils.Contains(value.m_Tags, "melee"))
            {
                m_skillDistanceObj.SetActive(true);
                m_dataContextBhv.SetSpriteValue("skill_distance_icon", m_meleeSprite);
                string distType = Singleton<Localization>.Instance.GetString("skill_tag_melee");
                m_dataContextBhv.SetStringValue("skill_distance_type", distType);
            }
            else if (ListUtils.Contains(value.m_Tags, "ranged"))
            {
                m_skillDistanceObj.SetActive(true);
                m_dataContextBhv.SetSpriteValue("skill_distance_icon", m_rangedSprite);
                string distType = Singleton<Localization>.Instance.GetString("skill_tag_ranged");
                m_dataContextBhv.SetStringValue("skill_distance_type", distType);
            }
            else
            {
                m_skillDistanceObj.SetActive(false);
            }
        }

        /// <summary>
        /// The list is cleared after recycling so the same label is never recycled twice.
        /// </summary>
        private void ClearCreatedSkillTargets()
        {
            foreach (GameObject label in m_skillTargetsCreated)
            {
                m_skillTargetLabelPool.Recycle(label);
            }
            m_skillTargetsCreated.Clear();
        }

        [SerializeField] private SkillPositionUiBhv m_skillPositions;
        [SerializeField] private GameObjectPoolBhv m_skillTargetLabelPool;
        [SerializeField] private GameObject m_skillDistanceObj;
        [SerializeField] private Sprite m_meleeSprite;
        [SerializeField] private Sprite m_rangedSprite;

        /// <summary>
        /// Holds only the labels this element spawned and has not yet recycled.
        /// </summary>
        private List<GameObject> m_skillTargetsCreated = new List<GameObject>();
    }
}
