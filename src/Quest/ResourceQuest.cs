/*
 * Quest presentation data: two loot quest prefabs and a list of dialogs keyed by step id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;
using UnityEngine.Serialization;

namespace Assets.Code.Quest
{
    [CreateAssetMenu(fileName = "Quest", menuName = "TalbeVik/Resources/Quest")]
    public class ResourceQuest :  ScriptableObject
    {
        [SerializeField]
        public GameObject m_lootQuestPrefab;
        
        [SerializeField]
        public GameObject m_lootQuestVerbosePrefab;
        
        /// <summary>
        /// Each entry links a step id to a dialog title and description.
        /// </summary>
        [SerializeField]
        public List<DialogByStep> m_dialogBySteps;

    }

    [Serializable]
    public class DialogByStep
    {
        [SerializeField]
        public string m_stepId;
        
        [SerializeField]
        public string m_dialogTitle;
        
        [SerializeField]
        public string m_dialogDescription;
    }
}
