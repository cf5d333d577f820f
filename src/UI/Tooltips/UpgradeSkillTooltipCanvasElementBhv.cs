/*
 * Canvas-side panel for upgrade skill tooltips. It stores the upgrade text in its data context and
 * fills a pool with one label per result line of the upgrade skill. It also switches the upgrade
 * objects together with the hold-to-expand hint and the upgrade title. Spawned labels are tracked
 * so that they can all be recycled before the next fill.
 */
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Tooltips
{
    public class UpgradeSkillTooltipCanvasElementBhv : SkillTooltipCanvasElementBhv
    {
        [SerializeField] private List<GameObject> m_upgradeObjects = new List<GameObject>();
        [SerializeField] private GameObjectPoolBhv m_upgradeTargetLabelPool;
        [SerializeField] private GameObject m_holdToExpandObj;
        [SerializeField] private GameObject m_upgradeTitleObj;
        private List<GameObject> m_upgradeTargetsCreated = new List<GameObject>();
        private bool m_expandable = false;
        /// <summary>
        /// Setting this to true hides the upgrade objects and shows the hold hint. Setting it to
        /// false shows the objects and hides both the hint and the title.
        /// </summary>
        public bool Expandable { get { return m_expandable; } set { m_expandable = value; SetUpgradeObjectsActive(value == false); } }

        public string UpgradeSkillText {
            set {
                m_dataContextBhv.SetStringValue("skill_tooltip_upgrade_text", FormatSkillUpgradeText(value));
                // Toggling the pool's object off and on, then forcing a rebuild, recalculates its
                // layout within the same frame.
                m_upgradeTargetLabelPool.gameObject.SetActive(false);
                m_upgradeTargetLabelPool.gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_upgradeTargetLabelPool.transform.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// The list is always cleared first, so a null skill leaves no labels. Labels are spawned
        /// while the pool object is inactive, and SetSiblingIndex keeps their order matching the
        /// result list.
        /// </summary>
        public void SetUpgradeSkill(ActorDataSkill value, uint actorGuid)
        {
            ClearCreatedUpgradeSkillTargets();

            if (value == null)
            {
                return;
            }

            m_upgradeTargetLabelPool.gameObject.SetActive(false);
            List<string> targetString = SkillDescription.GetResultStringsByTargetType(value, false, actorGuid);
            for (int i = 0; i < targetString.Count; i++)
            {
                GameObject item = m_upgradeTargetLabelPool.Spawn(m_upgradeTargetLabelPool.transform);
                item.GetComponent<Code.Data.DataContextBhv>().SetStringValue("target_text", FormatSkillUpgradeText(targetString[i]));
                item.GetComponentInChildren<TextMeshProUGUI>().text = targetString[i];
                item.transform.SetSiblingIndex(i);
                m_upgradeTargetsCreated.Add(item);
            }

            m_upgradeTargetLabelPool.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_upgradeTargetLabelPool.transform.GetComponent<RectTransform>());
        }

        private void ClearCreatedUpgradeSkillTargets()
        {
            foreach (GameObject upgradeTargetObject in m_upgradeTargetsCreated)
            {
                m_upgradeTargetLabelPool.Recycle(upgradeTargetObject);
            }

            m_upgradeTargetsCreated.Clear();
        }

        /// <summary>
        /// The {notable} token is left for GetSubstitutedText to resolve.
        /// </summary>
        private string FormatSkillUpgradeText(string value)
        {
            return Singleton<Localization>.Instance.GetSubstitutedText("<color=#{notable}>" + value + "</color>");
        }

        /// <summary>
        /// Only an expandable panel shows the hold hint, as the opposite of the section, and shows
        /// the title along with it.
        /// </summary>
        public void SetUpgradeObjectsActive(bool active)
        {
            foreach (GameObject obj in m_upgradeObjects)
            {
                obj.SetActive(active);
            }

            if (m_expandable)
            {
                m_holdToExpandObj.SetActive(!active);
                m_upgradeTitleObj.SetActive(active);
            }
            else
            {
                m_holdToExpandObj.SetActive(false);
                m_upgradeTitleObj.SetActive(false);
            }
        }
    }
}
