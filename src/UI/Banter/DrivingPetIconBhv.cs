/*
 * Shows the stagecoach's equipped pet as a clickable icon that is drawn greyscale except for a few
 * seconds after each click, and plays a pet sound on clicks that get past an audio spam delay.
 * Inventory and language events, once AddListeners has been called, show or hide the object and
 * rebuild the tooltip. UpdateTooltip also records the pet definition and clears m_iconSet, so a
 * later Update copies the new sprite once the item icon is loaded. Clicks are counted until a
 * quiet period passes. The FMOD event instance is allocated on first use and released in
 * OnDestroy.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Sfx;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale.Events;
using Assets.Code.Options;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using Assets.Code.Utils.Serialization;
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Banter
{
    public class DrivingPetIconBhv : UiBaseBhv, IPointerClickHandler
    {
        /// <summary>
        /// Click count that, once exceeded on an accepted click, calls OnPetAnnoyed, which sets it
        /// to zero so that every later accepted click calls it again.
        /// </summary>
        [SerializeField] int m_numClicksToPunishment = 10;
        /// <summary>
        /// Seconds without a click after which Update clears the click count and the timer.
        /// </summary>
        [SerializeField] float m_clickPunishResetTime = 10f;
        /// <summary>
        /// Seconds after a click during which the icon uses the default material instead of
        /// greyscale.
        /// </summary>
        [SerializeField] float m_coloredDuration = 4f;

        [SerializeField] Image m_petIcon;
        [SerializeField] TextTooltipBhv m_tooltipBhv;

        [SerializeField] Material m_greyscaleMaterial;

        /// <summary>
        /// Indexed by party size minus one, for example 3 party actors picks element 2, so it needs
        /// an entry for every party size that can occur.
        /// </summary>
        [SerializeField] List<Vector2> m_petPositions;

        //data
        int m_numAccumulatedClicks;
        /// <summary>
        /// Reset to zero by each click and by the click-count reset, and also drives the coloured
        /// window.
        /// </summary>
        float m_timeSinceLastClick;
        /// <summary>
        /// Null until UpdateTooltip finds a pet, and Update does nothing while it is null.
        /// </summary>
        ItemDefinition m_activePetDefinition;
        /// <summary>
        /// False means the next ready Update must copy the sprite for m_activePetDefinition.
        /// </summary>
        bool m_iconSet = false;
        /// <summary>
        /// Allocated lazily by TryAllocatePetSfx, reused for every accepted click, released in
        /// OnDestroy.
        /// </summary>
        private EventInstance m_eventInst;
        private AudioSpamDelayInstance m_spamDelayInst;

        [SerializeField] SelectionAudioSpamDelayType m_spamDelayType = (SelectionAudioSpamDelayType)AudioSpamDelayType.LONG;

        protected override void Awake()
        {
            base.Awake();
            // The inspector field is cast through SelectionCustomEnum back to the plain
            // AudioSpamDelayType the instance takes.
            m_spamDelayInst =
                new AudioSpamDelayInstance((AudioSpamDelayType)(SelectionCustomEnum<AudioSpamDelayType>)m_spamDelayType);
        }

        private void OnDestroy()
        {
            // The instance is only valid if a sound was requested; a failed release is logged, and
            // the handle is cleared either way.
            if (m_eventInst.isValid())
            {
                var result = m_eventInst.release();
                if (result != FMOD.RESULT.OK)
                {
                    RedDebug.LogWarning(
                        TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        string.Format("Couldn't release pet icon SFX ({0}).", result),
                        gameObject);
                }
            }

            m_eventInst = default;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // With no campaign, no roster or an empty party, the icon keeps its current position.
            if (CampaignBhv.HasInstance() &&
                CampaignBhv.Instance.Roster != null)
            {
                var partyActors = CampaignBhv.Instance.Roster.GetPartyActors();
                if (partyActors.Count > 0)
                {
                    var rect = GetComponent<RectTransform>();
                    rect.anchoredPosition =
                        m_petPositions[partyActors.Count - 1];
                }
            }
        }

        public void AddListeners()
        {
            // Nothing here calls this, so each call must be paired with RemoveListeners by the
            // owner.
            EventManager.AddListener<EventInventorySlotsChanged>(Handle_EventInventorySlotsChanged);
            EventManager.AddListener<EventLanguageFallbacksSet>(Handle_EventLanguageFallbacksSet);
        }

        public void RemoveListeners()
        {
            EventManager.RemoveListener<EventInventorySlotsChanged>(Handle_EventInventorySlotsChanged);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(Handle_EventLanguageFallbacksSet);
        }

        private void Handle_EventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            UpdateTooltip();
        }

        private void Handle_EventInventorySlotsChanged(EventInventorySlotsChanged obj)
        {
            SetActiveIfEquipped();
        }

        public void SetActiveIfEquipped()
        {
            // Visibility follows the upgrades' equipped pet amount, and the tooltip is rebuilt
            // only when shown.
            if (RunBhv.Instance.StageCoach.GetStageCoachUpgradesEquippedPetAmount() > 0)
            {
                gameObject.SetActive(true);
                UpdateTooltip();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateTooltip()
        {
            StringBuilder sb;
            // Only the first valid pet item is used; with none, the tooltip and the active
            // definition stay as they were.
            var list = RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.PET).GetValidItems();
            if (list.Count > 0)
            {
                var petItem = list[0];
                sb = new StringBuilder();
                sb.Append(
                    ItemDescription.GetDescription(
                        petItem.GetItemDefinition(),
                        -1,
                        0,
                        showCost: false,
                        showDiscard: false,
                        itemName: petItem.GetName()));
                
                // Population waits until the tooltip is enabled, and the lambda captures the
                // builder built here.
                m_tooltipBhv.AddPostEnableCallback(() => m_tooltipBhv.Populate(sb.ToString()));

                // Only a different definition forces a sprite refresh, so the same pet is not
                // looked up again.
                if (petItem.GetItemDefinition() != m_activePetDefinition)
                {
                    m_activePetDefinition = petItem.GetItemDefinition();
                    m_iconSet = false;
                }
            }
        }

        
        private void SetPetIcon()
        {
            m_iconSet = true;

            // A pooled icon prefab is borrowed just to read its sprite and is recycled straight
            // after; this local hides the component's own gameObject.
            var gameObject = InventoryUiUtils.SpawnItemPrefabFromObjectPool(
                InventoryUiUtils.GetItemIconPrefab(m_activePetDefinition));
            
            var appearanceBhv = gameObject.GetComponent<VariableAppearanceBhv>();
            // Appearance 1 is selected before the active child's Image sprite is read.
            appearanceBhv.SetAppearance(1, false);
            
            m_petIcon.sprite = appearanceBhv.GetActiveChild().GetComponent<Image>().sprite;
            
            InventoryUiUtils.RecycleItemPrefabToObjectPool(gameObject);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Every click counts and restarts the timer, even when the spam delay blocks the event
            // and the sound.
            m_numAccumulatedClicks++;
            m_timeSinceLastClick = 0;

            if (m_spamDelayInst.IsDelayComplete)
            {
                EventInspectPet.Trigger();
                HandlePetSfx();

                // With a threshold of 10, the first accepted click after 10 accumulated clicks,
                // before the reset time passes, triggers it.
                if (m_numAccumulatedClicks > m_numClicksToPunishment)
                {
                    OnPetAnnoyed();
                }

                // Restarts the delay, so clicks until it completes only add to the count.
                m_spamDelayInst.Refresh();
            }
        }

        protected override void Update()
        {
            base.Update();

            // This return also skips the click timer and the material switch until a pet icon is
            // loaded.
            if (!IsReadyToUpdateDisplay)
            {
                return;
            }

            if (!m_iconSet)
            {
                SetPetIcon();
            }

            //check if we are petting too much
            if (m_numAccumulatedClicks>0)
            {
                m_timeSinceLastClick += Time.deltaTime;
                // With a reset time of 10, the count clears once 10 seconds pass with no click.
                if (m_timeSinceLastClick>m_clickPunishResetTime)
                {
                    m_timeSinceLastClick = 0;
                    m_numAccumulatedClicks = 0;
                }
            }

            // A click sets the timer to 0, and the increment above makes it positive in the same
            // frame; with 4 coloured seconds and a 10 second reset, the icon is coloured for 4
            // seconds and then greyscale.
            if (m_timeSinceLastClick > 0 && m_timeSinceLastClick < m_coloredDuration)
            {
                m_petIcon.material = null;
            }
            else
            {
                m_petIcon.material = m_greyscaleMaterial;
            }
        }

        private void OnPetAnnoyed()
        {
            // Nothing in this component raises the threshold again.
            m_numClicksToPunishment = 0;
        }

        public bool IsReadyToUpdateDisplay =>
            (m_activePetDefinition!=null) && InventoryUiUtils.IsItemIconLoaded(m_activePetDefinition);

        
        private void TryAllocatePetSfx()
        {
            if (!m_eventInst.isValid())
            {
                // If the reference is null, the warning is logged and the instance stays
                // unallocated; the parameter and start calls that follow still run and log their
                // results.
                EventReference eventRef = AudioEventUtils.MakeEventReference(
                    "event:/driving/stagecoach_pet_pet");
                if (eventRef.IsNull)
                {
                    RedDebug.LogWarning(
                        TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        string.Format("Couldn't allocate {0} from \"{1}\" for pet icon SFX.",
                            nameof(EventInstance), eventRef),
                        null);
                    return;
                }

                m_eventInst = AudioMgr.Instance.Allocate(eventRef);
            }
        }

        private void HandlePetSfx()
        {
            if (m_activePetDefinition == null)
            {
                RedDebug.Log(
                    TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "No m_activePetDefinition for pet icon SFX.",
                    gameObject);
                return;
            }
            TryAllocatePetSfx();

            var parameterName = "pet_type";
            // The FMOD label is chosen from the pet's item definition.
            var parameterValue = StagecoachSfxBhv
                .GetPetLabelFromItemDefinition(m_activePetDefinition);
            
            var parameterResult = m_eventInst.setParameterByNameWithLabel(
                parameterName, parameterValue);
            if (parameterResult != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(
                    TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't set pet icon SFX \"" + parameterName + "\" to " +
                        "\"" + parameterValue + "\".",
                    gameObject);
            }

            FMOD.RESULT playResult = m_eventInst.start();
            if (playResult != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(
                    TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't play pet icon SFX.",
                    gameObject);
            }
        }
    }
}
