/*
 * Makes a region object respond to clicks and submits. While the region is selectable, a left
 * click or a submit invokes the configured command with the region's sub-screen prefab. It also
 * tracks which building object in its list is active and plays upgrade particles when a different
 * one becomes active. SetSelectable switches selection on or off together with the hover and
 * click-injection behaviours found among the children in Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.Utils;
using Assets.Code.UI;
using Assets.Code.UI.Screens;
using System.Collections.Generic;
using Assets.Code.Data.Bhv;
namespace Assets.Code.AltarOfHope
{
    public class AltarRegionTag : MonoBehaviour,
                                    IPointerClickHandler,
                                    ISubmitHandler
    {
        [SerializeField] private string m_regionKey;
        [SerializeField] private GameObject m_subScreenPrefab;
        [SerializeField] private UnityEvent<GameObject> m_onClickCmd;
        [SerializeField] private List<GameObject> m_buildingObjects = new List<GameObject>();
        [SerializeField] private ParticleSystem m_upgradeParticleSystem;
        [SerializeField] private Selectable m_selectableBhv;
        /// <summary>
        /// -1 means no active building object has been recorded yet.
        /// </summary>
        private int m_lastActiveBuildingObjIndex = -1;
        private UIPointerHoverBhv m_UIPointerHoverBhv;
        private InjectScriptableGameObjectOnClickBhv m_InjectScriptableGameObjectOnClickBhv;

        private bool m_selectable = true;

        public string RegionKey { get { return m_regionKey; } }
        public GameObject SubScreenPrefab { get { return m_subScreenPrefab; } }

        private void Awake()
        {
            m_UIPointerHoverBhv = GetComponentInChildren<UIPointerHoverBhv>();
            m_InjectScriptableGameObjectOnClickBhv = GetComponentInChildren<InjectScriptableGameObjectOnClickBhv>();
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (m_selectable && eventData.button == PointerEventData.InputButton.Left)
            {
                m_onClickCmd?.Invoke(m_subScreenPrefab);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (m_selectable)
            {
                m_onClickCmd?.Invoke(m_subScreenPrefab);
            }
        }

        /// <summary>
        /// Records the first active building object on enable, so later checks react only to
        /// changes. If none is active, the index keeps its previous value.
        /// </summary>
        public void OnEnable()
        {
            for(int i = 0; i < m_buildingObjects.Count; i++)
            {
                if (m_buildingObjects[i].activeSelf)
                {
                    m_lastActiveBuildingObjIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Compares each active object with the recorded index. For example, if index 0 was
        /// recorded and object 1 is now active, the index moves to 1 and the particles play.
        /// </summary>
        public void CheckToPlayUpgradeParticles()
        {
            for(int i = 0; i < m_buildingObjects.Count; i++)
            {
                if (m_buildingObjects[i].activeSelf && i != m_lastActiveBuildingObjIndex)
                {
                    m_lastActiveBuildingObjIndex = i;
                    PlayUpgradeParticles();
                }
            }
        }

        /// <summary>
        /// True when the screen stack holds an instance of this region's sub-screen prefab.
        /// </summary>
        public bool IsSubscreenOpen()
        {
            return SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(m_subScreenPrefab) != null;
        }

        public void PlayUpgradeParticles()
        {
            m_upgradeParticleSystem.gameObject.SetActive(true);
            m_upgradeParticleSystem.Play(true);
        }

        /// <summary>
        /// When not selectable, the hover, click-injection and Selectable components are turned off
        /// and the click and submit handlers do nothing. A non-empty lockedTooltipStr keeps the
        /// hover and click-injection components enabled even then.
        /// </summary>
        public void SetSelectable(bool selectable, string lockedTooltipStr = "")
        {
            m_selectable = selectable;
            m_UIPointerHoverBhv.enabled = selectable;
            m_InjectScriptableGameObjectOnClickBhv.enabled = selectable;
            m_selectableBhv.enabled = selectable;

            if(!string.IsNullOrEmpty(lockedTooltipStr))
            {
                m_InjectScriptableGameObjectOnClickBhv.enabled = true;
                m_UIPointerHoverBhv.enabled = true;
            }
        }
    }
}
