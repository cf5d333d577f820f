/*
 * Turns a click on this tab's button into two calls on the parent character sheet, showing the
 * panel mapped to this tab and selecting the tab, then plays a click sound throttled by a spam
 * delay. Awake caches the sheet and the delay tracker, Start hooks the click listener, and
 * OnDestroy unhooks it.
 */
using Assets.Code.Audio;
using Assets.Code.Audio.Sfx;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class CharacterSheetTabBhv : MonoBehaviour
    {
        [SerializeField, Tooltip("The unique tab identifier.")]
        private CharacterSheetUiBhv.Tab m_tab;
        [SerializeField]
        private SelectionAudioSpamDelayType m_spamDelayType = (SelectionAudioSpamDelayType)AudioSpamDelayType.SHORT;
        [SerializeField, Tooltip("The character sheet page associated with this tab.")]
        private GameObject m_charSheetPanelGO;

        private CharacterSheetUiBhv m_charSheetBhv = null;
        /// <summary>
        /// Looked up on each access, so AddListeners and RemoveListeners reach whatever Button is
        /// on this object at that moment.
        /// </summary>
        private Button Button => GetComponent<Button>();
        private AudioSpamDelayInstance m_spamDelayInst = null;

        public CharacterSheetUiBhv.Tab Tab => m_tab;
        public GameObject CharacterSheetPanel => m_charSheetPanelGO;

        #region Mono Behaviour    
        private void Awake()
        {
            // Searches this object and its ancestors, and clicks use the result without a null
            // check, so a CharacterSheetUiBhv must be found here.
            m_charSheetBhv = GetComponentInParent<CharacterSheetUiBhv>();
            m_spamDelayInst = new AudioSpamDelayInstance(m_spamDelayType);
        }
    
        private void Start()
        {
            AddListeners();
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
        
        private void OnDestroy()
        {
            RemoveListeners();
        }
        #endregion

        private void AddListeners()
        {
            Button.onClick.AddListener(HandleButtonClick);
        }

        private void RemoveListeners()
        {
            Button.onClick.RemoveListener(HandleButtonClick);
        }

        private void HandleButtonClick()
        {
            // The panel comes from the sheet's own mapping for m_tab, not from m_charSheetPanelGO.
            m_charSheetBhv.SetPanelActive(m_charSheetBhv.GetTabPanel(Tab));
            m_charSheetBhv.SelectTab(Tab);
            // Showing and selecting happen on every click, but the sound plays only once the delay
            // has elapsed, and Refresh restarts the delay, so rapid repeat clicks stay silent.
            if (m_spamDelayInst.IsDelayComplete)
            {
                m_spamDelayInst.Refresh();
                AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
            }
        }

        public void Select()
        {
            // Calls the Selectable handler directly, with fresh event data for the current
            // EventSystem.
            Button.OnSelect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
        }

        public void Deselect()
        {
            Button.OnDeselect(new UnityEngine.EventSystems.BaseEventData(UnityEngine.EventSystems.EventSystem.current));
        }
    }
}
