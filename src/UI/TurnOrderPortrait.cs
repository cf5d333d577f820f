/*
 * Shows one combat actor in the turn order: its portrait sprite, a team-coloured marker, a blessed
 * tint and a name tooltip, and highlights that actor while the portrait is hovered or selected.
 * Populate binds an actor and must run before the other members do anything useful; when a
 * different actor is bound, it clears the previous actor's highlights. Pointer enter and select
 * add a rim to the actor's model and highlight its info panel; exit, deselect and disable remove
 * them. While in combat mode it listens for hover, rename and input-state events, which play or
 * stop a sheen timeline and refresh the tooltip.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.UI.Events;
using Assets.Code.UI.Tooltips;
using Assets.Code.Campaign;
using Assets.Code.Utils;
using Assets.Code.Library;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Data;
using Assets.Code.UI.Managers;
using Assets.Code.Locale;
using Assets.Code.Rendering.MaterialPropertyBlocks;

namespace Assets.Code.UI
{
    public class TurnOrderPortrait : MonoBehaviour
        , IPointerEnterHandler
        , IPointerExitHandler
        , IPointerClickHandler
        , ISelectHandler
        , IDeselectHandler
        , ISubmitHandler
        , IGameModeEnterStart
        , IGameModeExitComplete
    {
        // PRAGMA MARK - CONST
        private const int TURN_ORDER_RIM_PRIORITY = 8;

        /// <summary>
        /// Receives the named values "color_marker", "portrait_sprite", "blessed" and
        /// "sheen_colour" that this class sets.
        /// </summary>
        [SerializeField]
        private DataContextBhv m_DataContextBhv;
        [SerializeField]
        private Color m_ActorHighlightColor;
        [SerializeField]
        private Color m_userColorMarker;
        [SerializeField]
        private Color m_userHoverColorMarker;
        [SerializeField]
        private Color m_enemyColorMarker;
        [SerializeField]
        private Color m_enemyHoverColorMarker;
        [SerializeField]
        private TextTooltipBhv m_tooltipBhv;
        [SerializeField]
        private PlayableDirector m_sheenDirector;
        [SerializeField]
        private Selectable m_selectable;

        /// <summary>
        /// Set when a hover or select starts and reset only in Clear. It stops a second rim when
        /// both pointer enter and select arrive, and lets Clear remove only a rim this portrait
        /// added.
        /// </summary>
        private bool m_hovering;
        private CombatActorBhv m_CombatActorBhv;
        /// <summary>
        /// The actor from the previous Populate, kept so that rebinding to a different actor can
        /// clear that actor's highlights.
        /// </summary>
        private CombatActorBhv m_LastCombatActorBhv;
        
        // PRAGMA MARK - Public Interface

        public void Populate(CombatActorBhv combatActor)
        {
            m_CombatActorBhv = combatActor;

            // Team index 0 gets the user colours; any other index gets the enemy colours.
            if (m_CombatActorBhv.ActorTeamIndex == 0)
            {
                m_DataContextBhv.SetColorValue("color_marker", m_userColorMarker);
            }
            else
            {
                m_DataContextBhv.SetColorValue("color_marker", m_enemyColorMarker);
            }

            //We grab the actor from the database we stored within the Library where the ActorInstance bootstraps
            // to its final form, however, if we can't find it in this way - use the backup method of finding
            // a resource within the CombatActorBhv
            ResourceActor baseActor = null;
            ActorInstance actor = m_CombatActorBhv.ActorInstance;
            if (actor != null)
            {
                // If the database is not a ResourceDatabaseActors, the cast and the
                // null-conditional call leave baseActor null, and the fallback below is used.
                baseActor = (Library<uint, ActorInstance>.Instance.GetResourceDatabase() as ResourceDatabaseActors)?.GetResource(actor.ActorDataId);
            }

            if (baseActor == null)
            {
                baseActor = m_CombatActorBhv.CurrentResource;
            }
            
            if (baseActor == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Missing {nameof(ResourceActor)} for actor \"{combatActor.GetActorGuid()}\".", gameObject);
                // m_CombatActorBhv already points at the new actor here, but the tooltip, blessed
                // flag and m_LastCombatActorBhv are left unchanged.
                return; // This actor is hosed we can't do anything with it
            }

            Sprite portraitSprite = baseActor != null ? baseActor.m_PortraitIcon : null;
            // Falls back to the parent class icon. If both are null, "portrait_sprite" is not set
            // and keeps whatever value it already had.
            if (portraitSprite == null && baseActor.m_ParentClass != null)
            {
                portraitSprite = baseActor.m_ParentClass.m_PortraitIcon;
            }

            if (portraitSprite != null)
            {
                m_DataContextBhv.SetSpriteValue("portrait_sprite", portraitSprite);
            }

            ActorInstance actorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(combatActor.GetActorGuid());
            if (actorInstance.TeamIndex == 0)
            {
                // The tooltip is filled through a callback registered on it, not set directly.
                // User actors show their own ActorName.
                m_tooltipBhv.AddPostStartCallback(() => { m_tooltipBhv.Populate(actorInstance.ActorName); });
            }
            else
            {
                // Enemies use the localized string keyed by their data id. When that lookup is
                // empty, no callback is added and the tooltip keeps its previous text.
                string enemyName = Singleton<Locale.Localization>.Instance.TryGetString(actorInstance.ActorDataId);
                if (!string.IsNullOrEmpty(enemyName))
                {
                    m_tooltipBhv.AddPostStartCallback(() => { m_tooltipBhv.Populate(enemyName); });
                }
            }

            //Tint the portrait for the blessing
            m_DataContextBhv.SetBoolValue("blessed", actorInstance.BossModifier != null);
            
            // Clear also sets m_hovering to false. Rebinding to a different actor while hovered
            // removes the old rim, so the check below adds no rim to the new actor. Re-populating
            // the same actor skips Clear, and the rim is applied again.
            if (m_LastCombatActorBhv != null && m_LastCombatActorBhv != combatActor)
            {
                Clear(m_LastCombatActorBhv);
            }

            m_LastCombatActorBhv = combatActor;

            if (m_hovering)
            {
                AddRim(m_CombatActorBhv);
            }

            // Rewinds the sheen timeline for every newly populated actor.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_sheenDirector);
        }

        private void OnHoverStarted()
        {
            // When the tooltip component is disabled, no highlight starts at all.
            if (!m_hovering && m_tooltipBhv.enabled)
            {
                m_hovering = true;
                AddRim(m_CombatActorBhv);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverStarted();
        }

        /// <summary>
        /// Shared by pointer exit, deselect and OnDisable. It does nothing until Populate has bound
        /// an actor.
        /// </summary>
        public void ClearActiveActorHighlights()
        {
            if (m_CombatActorBhv == null)
            {
                return;
            }
            Clear(m_CombatActorBhv);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ClearActiveActorHighlights();
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            ClearActiveActorHighlights();
        }

        void OnClick()
        {
            if (m_CombatActorBhv == null)
            {
                Debug.LogError("Can't inspect actor with null m_CombatActorBhv.", this.gameObject);
                return;
            }

            // Only actors in the campaign roster's party can be inspected. Any other actor plays
            // the invalid-click sound instead.
            Roster roster = CampaignBhv.Instance.Roster;
            uint actorId = m_CombatActorBhv.GetActorGuid();
            if (roster.GetIsActorInParty(actorId))
            {
                EventInspectActor.Trigger(actorId);
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            }
            else
            {
                AudioMgr.Instance.Play(AudioPathsBhv.ClickInvalid);
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnClick();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button counts; right and middle clicks are ignored.
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            OnClick();
        }

        /// <summary>
        /// Without this, disabling the portrait mid-hover would leave the rim and info highlight on
        /// the actor.
        /// </summary>
        void OnDisable()
        {
            ClearActiveActorHighlights();
        }

        private void AddRim(CombatActorBhv combatActor)
        {
            // Passes both team colours and this gameObject. Clear passes the same gameObject to
            // ClearRim.
            ActorUtils.AddRim(combatActor
                , m_enemyColorMarker
                , m_userColorMarker
                , gameObject);

            // Also highlight the actor's info.
            ActorInfoUiBhv actorInfoUi = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetActorInfo(combatActor.GetActorGuid());
            // The info panel is highlighted only when CombatUiBhv has one for this actor's guid.
            if (actorInfoUi != null)
            {
                actorInfoUi.ShowModelHighlight(true);
            }
        }
        
        void Clear(CombatActorBhv combatActor)
        {
            // The rim is removed only if this portrait added it. The info-panel highlight is
            // cleared whether or not a hover was active.
            if (m_hovering)
            {
                m_hovering = false;
                ActorUtils.ClearRim(combatActor, gameObject);
            }
            
            // Clear any highlight on actor's info:
            if (combatActor != null && SingletonMonoBehaviour<CombatUiBhv>.HasInstance(false))
            {
                // The info panel is looked up only when a CombatUiBhv instance exists; AddRim does
                // not make this check.
                ActorInfoUiBhv actorInfoUi = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetActorInfo(combatActor.GetActorGuid());
                if (actorInfoUi != null)
                {
                    actorInfoUi.ShowModelHighlight(false);
                }
            }
        }

        private MaterialPropertyOverride m_MatPropOverride_RimFlip = new MaterialPropertyOverride("_RimFlip", 0f);
        private MaterialPropertyOverride m_MatPropOverride_RimColour = new MaterialPropertyOverride("_RimColour", Color.white, MaterialPropertyBlendType.Override);
        private MaterialPropertyOverride m_MatPropOverride_RimLightBlend = new MaterialPropertyOverride("_RimLight", 1f);
        private MaterialPropertyOverride m_MatPropOverride_ColorTintColor = new MaterialPropertyOverride("_ColorTintColor", Color.white, MaterialPropertyBlendType.TopTwo);
        private MaterialPropertyOverride m_MatPropOverride_Rim = new MaterialPropertyOverride("_RIM", true, isKeyword: true);
        private MaterialPropertyOverride m_MatPropOverride_Flip_Rim = new MaterialPropertyOverride("_FLIP_RIM", true, isKeyword: true);

        #region IGameModeEnterStart

        /// <summary>
        /// Listeners are added only when entering COMBAT and removed only on leaving COMBAT. The
        /// two lists must stay matched, or handlers will be duplicated or left registered.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.COMBAT)
            {
                EventManager.AddListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged);
                EventManager.AddListener<EventHeroNameChanged>(HandleEventHeroNameChanged);
                EventManager.AddListener<EventCombatInputStateChanged>(HandleCombatStateChanged);
            }
        }

        #endregion

        #region IGameModeExitComplete

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                EventManager.RemoveListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged);
                EventManager.RemoveListener<EventHeroNameChanged>(HandleEventHeroNameChanged);
                EventManager.RemoveListener<EventCombatInputStateChanged>(HandleCombatStateChanged);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Refreshes the tooltip when the bound actor is renamed. Unlike Populate, the enemy branch
        /// uses GetString and has no empty-string check.
        /// </summary>
        private void HandleEventHeroNameChanged(EventHeroNameChanged obj)
        {
            if (m_CombatActorBhv != null &&  obj.m_ActorGuid == m_CombatActorBhv.GetActorGuid())
            {
                ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(obj.m_ActorGuid);
                if (actor.TeamIndex == 0)
                {
                    m_tooltipBhv.AddPostStartCallback(() => { m_tooltipBhv.Populate(actor.ActorName); });
                }
                else
                {
                    m_tooltipBhv.AddPostStartCallback(()=> {m_tooltipBhv.Populate(Singleton<Localization>.Instance.GetString(actor.ActorDataId));});
                }
             
            }
        }


        /// <summary>
        /// An event with a null actor is ignored entirely. A hover-on for this actor sets the team
        /// hover colour, then rewinds and plays the sheen. A hover-off, or any hover change for a
        /// different actor, rewinds and stops the sheen.
        /// </summary>
        private void HandleEventActorSelectionHoverChanged(EventActorSelectionHoverChanged obj)
        {
            if (m_CombatActorBhv != null && obj.m_ActorBhv != null)
            {
                if (obj.m_ActorBhv.GetActorGuid() == m_CombatActorBhv.GetActorGuid())
                {

                    if (obj.m_IsHovered)
                    {
                        if (m_CombatActorBhv.ActorTeamIndex == 0)
                        {
                            m_DataContextBhv.SetColorValue("sheen_colour", m_userHoverColorMarker);
                        }
                        else
                        {
                            m_DataContextBhv.SetColorValue("sheen_colour", m_enemyHoverColorMarker);
                        }
                        
                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_sheenDirector);
                        m_sheenDirector.Play();

                    }
                    else
                    {
                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_sheenDirector);
                        m_sheenDirector.Stop();
                    }
                }
                else
                {
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_sheenDirector);
                    m_sheenDirector.Stop();
                }
            }
        }

        private void HandleCombatStateChanged(EventCombatInputStateChanged evt)
        {
            // Entering skill selection resets the portrait sheens; other input states leave them
            // as they are.
            if (evt.InputState == SkillSelectionBhv.InputState.SKILL_SELECT)
            {
                ResetPortaits();
            }
        }

        #endregion

        /// <summary>
        /// Rewinds and stops the sheen unless this portrait's actor is the one the hover query
        /// reports. It does nothing when no actor is bound.
        /// </summary>
        public void ResetPortaits()
        {
            uint hoveredActorGuid = QueryHoveredActor.Trigger().m_actorGuid; 

            if (m_CombatActorBhv != null && m_CombatActorBhv.GetActorGuid() != hoveredActorGuid)
            {
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_sheenDirector);
                m_sheenDirector.Stop();
            }
        }
    }
}
