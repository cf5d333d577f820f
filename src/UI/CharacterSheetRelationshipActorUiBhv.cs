/*
 * Draws one teammate entry on a character sheet's relationship panel. The parent
 * CharacterSheetRelationshipDisplay calls Init, which spawns pooled pips for the connection's
 * leaning, sizes coloured band rectangles from leaning level definitions, writes a "pip_value"
 * string and queues tooltip text. Pointer and selection callbacks pass hover state to the parent
 * panel, which swaps lighting, and recolour the portrait border. Clicking or submitting switches
 * the active character sheet to the other actor of the connection. While an inventory slot
 * selection runs, events subscribed in OnEnable and removed in OnDisable make the entry's
 * Selectable non-interactive.
 */
using System.Collections.Generic;
using Assets.Code.Affinity;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Library;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.Actor;

namespace Assets.Code.UI
{
    public class CharacterSheetRelationshipActorUiBhv:
        MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerClickHandler,
        ISelectHandler,
        IDeselectHandler,
        ISubmitHandler   
    {
        /// <summary>
        /// Width in UI units of one leaning step; every band width below is a step count times this
        /// value, so it should match the pitch of the pips.
        /// </summary>
        [Header("Affinity Band")]
        [SerializeField] private float m_pipChunkSize = 28f;

        [SerializeField] private GameObjectPoolBhv m_pipPool = null;
        [SerializeField] private Color m_neutralTint = Color.white;
        [SerializeField] private Color m_activatedTint = Color.red;
        [SerializeField] private HorizontalLayoutGroup m_PipContainer = null;
        [SerializeField] private TextTooltipBhv m_relationshipTooltip = null;
        [SerializeField] private RectTransform m_fullBand = null;
        [SerializeField] private RectTransform m_positiveBand = null;
        [SerializeField] private RectTransform m_veryPositiveBand = null;

        [SerializeField] private RectTransform m_negativeBand = null;
        [SerializeField] private RectTransform m_veryNegativeBand = null;

        [Header("Selection Effects")]
        [SerializeField] private Image m_portraitBoarder = null;
        [SerializeField] private Color m_unselectedColor = Color.black;
        [SerializeField] private Color m_selectedColor = Color.white;

        /// <summary>
        /// Pips spawned by the last Init, kept so ClearPips can return them to the pool before the
        /// next Init spawns a new set.
        /// </summary>
        private List<GameObject> m_pipsAdded = new List<GameObject>();

        private void Awake()
        {
            // The pool is initialised here so Init can spawn from it; m_selectable is cached
            // because the slot-select handlers toggle it.
            m_pipPool.Init();
            m_selectable = GetComponent<Selectable>();
        }

        private void OnEnable()
        {
            EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
            EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
        }

        private void OnDisable()
        {
            // Restores the unselected border and closes the tooltip, so a re-enabled entry does
            // not start out highlighted.
            m_portraitBoarder.color = m_unselectedColor;
            m_relationshipTooltip.OnDeselect(null);

            EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
            EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
        }

        void HandleBeginSlotSelect(EventBeginInventoryItemSlotSelect obj)
        {
            // Blocks interaction with this entry while an inventory slot selection is running;
            // HandleEndSlotSelect turns it back on.
            m_selectable.interactable = false;
        }

        void HandleEndSlotSelect(EventEndInventoryItemSlotSelect obj)
        {
            m_selectable.interactable = true;
        }

        private CharacterSheetRelationshipDisplay m_parentPanel;
        private AffinityConnection m_connection;
        private Selectable m_selectable;

        public void Init(CharacterSheetRelationshipDisplay parent, AffinityConnection connection, ResourceDatabaseAffinityRelationship affinityRelationshipResourceDb, ActorInstance activeActor)
        {
            m_parentPanel = parent;
            m_connection = connection;

            // Returns pips from any previous Init first, so re-initialising the same entry does
            // not stack pips.
            ClearPips();

            AffinityRelationshipDefinition relationship = connection.GetCurrentRelationship();

            int leaning = connection.GetLeaning();
            int leaningMax = 0;
            // Pips are lit by magnitude only: a leaning of -3 or 3 with a maximum of 5 lights the
            // first three pips either way and shows "3/5".
            int leaningLeft = leaning;

            leaningMax = connection.GetLeaningMax();
            if (leaningLeft < 0)
            {
                leaningLeft *= -1;
            }

            // Negative spacing in the horizontal layout group makes neighbouring pips overlap.
            m_PipContainer.spacing = -40;

            for (int i = 0; i < leaningMax; i++)
            {
                // Forces the activated tint to full opacity, whatever alpha was set in the
                // inspector.
                m_activatedTint.a = 1;
                GameObject pip = m_pipPool.Spawn(m_PipContainer.transform);
                m_pipsAdded.Add(pip);
                // The colour goes on the pip's first child, so the pip prefab needs an Image on
                // child 0.
                Image pipImage = pip.transform.GetChild(0).gameObject.GetComponent<Image>();
                if (leaningLeft > 0 && i < leaningLeft)
                {
                    pipImage.color = m_activatedTint;
                }
                else
                {
                    pipImage.color = m_neutralTint;
                }
            }

            // The full band spans every step: leaningMax 10 with a chunk size of 28 gives a width
            // of 280.
            Vector2 size = m_fullBand.sizeDelta;
            size.x = leaningMax * m_pipChunkSize;
            m_fullBand.sizeDelta = size;

            AffinityLeaningLevelDefinition friendly = SingletonMonoBehaviour<Library<string, AffinityLeaningLevelDefinition>>.Instance.GetLibraryElement("neutral");
            size = m_positiveBand.sizeDelta;
            // The positive band covers the steps above the "neutral" level's maximum. For example,
            // leaningMax 10 and a neutral maximum of 3 give 7 steps, 196 wide at the default chunk
            // size.
            int foByParameter = leaningMax - friendly.m_LeaningMax;
            size.x = foByParameter *  m_pipChunkSize;
            m_positiveBand.sizeDelta = size;

            AffinityLeaningLevelDefinition veryFriendly = SingletonMonoBehaviour<Library<string, AffinityLeaningLevelDefinition>>.Instance.GetLibraryElement("very_friendly");
            size = m_veryPositiveBand.sizeDelta;
            // The +1 makes the range inclusive: leaningMax 10 and a very_friendly minimum of 8
            // cover steps 8 to 10, which is three steps.
            int vfByParameter = leaningMax - veryFriendly.m_LeaningMin + 1;
            size.x = vfByParameter *  m_pipChunkSize;
            m_veryPositiveBand.sizeDelta = size;

            size = m_negativeBand.sizeDelta;
            // The negative band counts the steps below the "neutral" level's minimum; a minimum of
            // 4 gives 3 steps.
            int fbByParameter = friendly.m_LeaningMin - 1;
            size.x = fbByParameter * m_pipChunkSize;
            m_negativeBand.sizeDelta = size;

            AffinityLeaningLevelDefinition veryUnFriendly = SingletonMonoBehaviour<Library<string, AffinityLeaningLevelDefinition>>.Instance.GetLibraryElement("very_unfriendly");
            size = m_veryNegativeBand.sizeDelta;
            // The very negative band takes the very_unfriendly level's maximum directly as its
            // step count.
            int vpByParameter = veryUnFriendly.m_LeaningMax;
            size.x = vpByParameter * m_pipChunkSize;
            m_veryNegativeBand.sizeDelta = size;

            // Writes the lit/total pip count into a DataContextBhv, which must be present on the
            // same object.
            GetComponent<Assets.Code.Data.DataContextBhv>().SetStringValue("pip_value", string.Format("{0}/{1}", leaningLeft, leaningMax));

            string tooltipString = GetTooltipText(relationship, connection, activeActor);
            // The text is built now but is applied through the tooltip's post-start callback
            // rather than by calling Populate directly.
            m_relationshipTooltip.AddPostStartCallback(() => m_relationshipTooltip.Populate(tooltipString));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_parentPanel.OnActorHover(m_connection);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_parentPanel.OnActorHoverExit();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }

        /// <summary>
        /// Picks the connection's actor that is not the actor currently shown on the sheet. If
        /// several guids differ, the last one wins; if every guid matches, 0 is passed.
        /// </summary>
        private void OnClick()
        {
            uint curActorGuid = 0;

            foreach (uint actorGuid in m_connection.ActorGuids)
            {
                if (actorGuid != CommonUiBhv.Instance.ActiveCharacterSheetActorGuid)
                {
                    curActorGuid = actorGuid;
                }
            }

            CommonUiBhv.Instance.SetActiveCharacterSheetActor(curActorGuid);
        }

        private void ClearPips()
        {
            foreach (GameObject item in m_pipsAdded)
            {
                m_pipPool.Recycle(item);
                item.transform.SetAsLastSibling();
            }

            m_pipsAdded.Clear();
        }

        private string GetTooltipText(AffinityRelationshipDefinition relationshipDefinition, AffinityConnection connection, ActorInstance activeActor)
        {
            // The inspected actor is whichever of the first two connection guids is not the active
            // actor.
            AffinityLeaningLevelDefinition level = connection.GetAffinityLeaningLevel();
            uint otherActorGuid = connection.ActorGuids[0];
            if (otherActorGuid == activeActor.ActorGuid)
            {
                otherActorGuid = connection.ActorGuids[1];
            }

            ActorInstance inspectedActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(otherActorGuid);

            // A formed relationship has its own text keyed by its id; otherwise the current
            // leaning level's text is used. Either string receives the active actor's name as {0}
            // and the other actor's name as {1}.
            string locKey;
            if(relationshipDefinition != null)
            {
                locKey = "affinity_actor_tooltip_" + relationshipDefinition.m_Id;
            }
            else
            {
                locKey = "affinity_actor_tooltip_leaning_level_" + level.m_Id;
            }

            string localisedString = string.Format(
                Singleton<Localization>.Instance.GetString(locKey, true),
                activeActor.ActorName,
                inspectedActor.ActorName);

            // The chances always come from the leaning level, even when a relationship is set, and
            // are appended after a blank line.
            IReadOnlyDictionary<string, float> tagChanceEffects = level.RelationshipTagChances;
            string chancesString = ActorDescription.GetRelationshipChancesString(activeActor, inspectedActor, tagChanceEffects);

            return string.Format("{0}\n\n{1}", localisedString, chancesString);
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_relationshipTooltip.OnSelect(eventData);

            m_parentPanel.OnActorHover(m_connection);
            m_portraitBoarder.color = m_selectedColor;

            // Selecting an entry, for example by gamepad navigation, also moves input focus to the
            // character sheet.
            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.CHARACTER_SHEET);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            m_relationshipTooltip.OnDeselect(eventData);

            m_parentPanel.OnActorHoverExit();
            m_portraitBoarder.color = m_unselectedColor;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            // Submit behaves exactly like a pointer click.
            OnClick();
        }
    }
}
