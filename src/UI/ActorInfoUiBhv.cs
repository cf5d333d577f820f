/*
 * Drives one pooled overlay per combat actor. The overlay follows the actor's transform on screen
 * and shows its health and stress bars, token, buff and DoT icons, turn-remaining pips and a
 * boss-modifier flag. When the pool spawns the overlay, OnSpawned subscribes it to the event bus,
 * and Populate then binds it to an actor GUID. Most event handlers only check that GUID and set a
 * dirty flag; LateUpdate repositions the panel each frame and runs Refresh while the flag is set
 * and CanRefresh allows it. Refresh reads the actor from the actor library and rebuilds icons from
 * GameObject pools. Icon behaviours hand themselves back through RecycleToken and RecycleDot, and
 * OnRecycle unsubscribes the overlay and returns every icon it still holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Buff;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Condition;
using Assets.Code.Dot;
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.Locale.Events;
using Assets.Code.ActOut.Events;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Rules;
using Assets.Code.Token;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Boss;
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    /// <summary>
    /// Pointer enter and exit only toggle the hover flag that answers QueryHoveredActor. The pool
    /// callbacks OnSpawned and OnRecycle bracket each use of a pooled instance, so listeners exist
    /// only while the overlay is live.
    /// </summary>
    public class ActorInfoUiBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler, IPoolableEvents<GameObject>, IActorInfoUI {
        /// <summary>
        /// Dirty flag read by LateUpdate. It starts true so the first frame with CanRefresh set
        /// rebuilds the panel. MarkForRefresh(false) sets it, RefreshTokens sets it again when pop
        /// text delays spawning, and Refresh clears it first thing.
        /// </summary>
        private bool m_MarkForRefresh = true;
        /// <summary>
        /// User-controlled gate for the DoT panel, combined with the alive state at the end of
        /// Refresh. Populate and OnRecycle both reset it to true.
        /// </summary>
        private bool m_dotPanelActive = true;
        /// <summary>
        /// One icon per DoT definition m_Type, and that icon holds every instance of the type.
        /// </summary>
        private Dictionary<string, DotIconBhv> m_dotIcons = new Dictionary<string, DotIconBhv>();
        /// <summary>
        /// One stacked icon per token definition id, used for tokens whose resource has no variant
        /// sprites. The icon's count is compared against the live instance count in RefreshTokens.
        /// </summary>
        private Dictionary<string, TokenIconBhv> m_TokenIcons = new Dictionary<string, TokenIconBhv>();
        /// <summary>
        /// One icon per TokenInstance, used for resources with variant sprites. RefreshTokens
        /// leaves these instances out of the stacked counts and fades their icons out once the
        /// instance is no longer visible.
        /// </summary>
        private Dictionary<TokenInstance, TokenIconBhv> m_variantIcons = new Dictionary<TokenInstance, TokenIconBhv>();
        /// <summary>
        /// Icons made by SpawnLinkedToken, keyed by the caller's id. Refresh never touches them;
        /// they leave only through RecycleToken with isLinked set, or through OnRecycle.
        /// </summary>
        private Dictionary<string, TokenIconBhv> m_LinkedTokens = new Dictionary<string, TokenIconBhv>();
        /// <summary>
        /// Pooled turn pips. RefreshTurnIndicators keeps their count equal to m_turnsRemaining.
        /// </summary>
        private List<GameObject> m_turnIndicatorsSpawned = new List<GameObject>();

        [SerializeField] private DataContextBhv m_DataContextBhv;
        [Header("Actor Info")]
        [SerializeField] [Tooltip("Contains all the usual actor info UI.")]private GameObject m_LivingPanelGO;
        /// <summary>
        /// Indexed by the actor's size minus one, as are the health bar and highlight size lists.
        /// Entry 0 is also the hitbox fallback when the size index is negative.
        /// </summary>
        [SerializeField] private List<Vector2> m_hitboxSizes;
        [SerializeField] private List<Vector2> m_healthBarSizes;
        [SerializeField] CombatActorHitboxBhv m_characterHitboxBhv;
        /// <summary>
        /// Marker placed along its parent's width by RefreshTokens from token remove-condition
        /// values, and hidden when no such value exists.
        /// </summary>
        [SerializeField] RectTransform m_healthNotch;
        [SerializeField] AffinityChangeUIBhv m_affinityChangeBhv;
        
        [Header("Actor Info - Tokens")]
        [SerializeField] private GameObjectPoolBhv m_TokenPoolBhv;
        
        [Header("Actor Info - Status Bars")]        
        [SerializeField] StatusBarBhv m_HealthBar;
        [SerializeField] RectTransform m_HealthBarObj;
        [SerializeField] StressBarBhv m_StressBar;
        /// <summary>
        /// Tooltips sized like the health bar in ResizeHealthBars and filled with health and stress
        /// text by PopulateStatusBarTooltips.
        /// </summary>
        [SerializeField] private List<TextTooltipBhv> m_statusBarTooltips;
        [SerializeField] GameObjectPoolBhv m_turnRemainingIndicatorPool;
        
        [Header("Actor Info - Buffs")]
        [SerializeField] [Tooltip("Container for displayed buff icons.")]private List<GameObject> m_BuffIcons;
        
        [Header("Actor Info - Dots")]
        [SerializeField] [Tooltip("Container for displayed dot icons.")]private GameObject m_DotPanel;
        [SerializeField] [Tooltip("Database to grab dot resources from.")]private ResourceDatabaseDots m_DotResourceDatabase;
        [SerializeField] [Tooltip("Prefab for dot icons.")]private GameObject m_DotIconPrefab;

        [SerializeField] private GameObjectPoolBhv m_dotPoolBhv;
    
        [Header("Hover Panel")] 
        [SerializeField] private GameObject m_hoverInfoPanel;
        
        [Header("Model Highlight")] 
        [SerializeField] private CanvasGroup m_modelHighlightGroup;
        /// <summary>
        /// Chosen by team in Populate and written to the data context as "highlight_colour".
        /// </summary>
        [SerializeField] private Color m_heroHighlightColour;
        [SerializeField] private Color m_enemyHighlightColour;
        /// <summary>
        /// Indexed by size minus one in ResizeHealthBars.
        /// </summary>
        [SerializeField] private List<Vector2> m_modelHighlightSizes;

        [Header("Actor Info - Positioning")]
        [SerializeField] [Tooltip("Worldspace Offset from Actor")] private Vector3 m_WorldspaceOffset;
        /// <summary>
        /// Replaces the projected y entirely, so the overlay follows the actor horizontally but
        /// stays at a fixed local height.
        /// </summary>
        [SerializeField] [Tooltip("Local Y Offset")] private float m_LocalYOffset;

        /// <summary>
        /// Zero means no actor is bound; ActorTransform only looks up a transform for a GUID above
        /// zero.
        /// </summary>
        private uint m_ActorGuid;
        private Transform m_ActorTransform;
        /// <summary>
        /// Backing field for CanRefresh, which gates the deferred refresh in LateUpdate and
        /// IsAnimating.
        /// </summary>
        private bool m_CanRefresh;
        public uint ActorGuid { get { return m_ActorGuid;} }

        /// <summary>
        /// Resolves the transform lazily and caches it. If the lookup fails the overlay is marked
        /// for removal, so the lookup and warning are not repeated every frame and LateUpdate stops
        /// early from then on.
        /// </summary>
        private Transform ActorTransform
        {
            get
            {
                if (m_ShouldRemove == false && m_ActorTransform == null && m_ActorGuid > 0)
                {
                    m_ActorTransform = FindActorTransform(m_ActorGuid);
                    if (m_ActorTransform == null)
                    {
                        SetShouldRemove();
                        Debug.LogWarning(string.Format("Couldn't find {0} with GUID {1}.", nameof(m_ActorTransform), m_ActorGuid), gameObject);
                    }
                }
                return this.m_ActorTransform;
            }
        }
        
        /// <summary>
        /// False when the overlay is disabled, marked for removal or not allowed to refresh.
        /// Otherwise true while the health bar, any DoT icon or any stacked token icon still
        /// animates. Variant and linked token icons are not consulted.
        /// </summary>
        public bool IsAnimating 
        { 
            get 
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                if (GetShouldRemove())
                {
                    return false;  
                }
                if (!CanRefresh)
                {
                    return false;
                }
                
                if (m_HealthBar.IsBarUpdating)
                {
                    return true;
                }
                
                foreach (DotIconBhv dotIconBhv in m_dotIcons.Values)
                {
                    if (dotIconBhv.IsAnimating)
                    {
                        return true;
                    }
                }
                
                foreach (KeyValuePair<string, TokenIconBhv> tokenIconPair in m_TokenIcons)
                {
                    if (tokenIconPair.Value.IsAnimating)
                    {
                        return true;
                    }
                }
                
                return false;
            } 
        }

        /// <summary>
        /// The setter pushes the value to each DoT icon held at that moment as its CanUpdate flag.
        /// </summary>
        public bool CanRefresh
        {
            get
            {
                return m_CanRefresh;
            }
            set
            {
                m_CanRefresh = value;
                foreach (DotIconBhv dotIconBhv in m_dotIcons.Values)
                {
                    dotIconBhv.CanUpdate = value;
                }
            }
        }

        public StatusBarBhv HealthBar { get { return m_HealthBar; } }

        public StressBarBhv StressBar { get { return m_StressBar; } }

        /// <summary>
        /// Set when the actor transform cannot be found or by SetShouldRemove, and cleared only by
        /// Populate. While set, LateUpdate does nothing and IsAnimating reports false.
        /// </summary>
        private bool m_ShouldRemove;
        /// <summary>
        /// Tracked from pointer events so Handle_QueryHoveredActor can report this actor.
        /// </summary>
        private bool m_Hovered;
        /// <summary>
        /// Built by RefreshDots and shown by TriggerHoverPanel; the hover panel opens only when it
        /// is non-empty.
        /// </summary>
        private string m_dotHoverString;

        /// <summary>
        /// Cached in OnSpawned and used each LateUpdate for the world-to-screen projection.
        /// </summary>
        private Camera m_MainCamera;
        /// <summary>
        /// Number of times this actor appears in the last turn order given to SetTurnsRemaining,
        /// minus any DecrementTurnsRemaining calls since.
        /// </summary>
        private int m_turnsRemaining = 0;
        /// <summary>
        /// Size last applied by ResizeHealthBars; Refresh compares it with the class size to detect
        /// a change.
        /// </summary>
        private int m_curSize;

        /// <summary>
        /// Caches the main camera and subscribes to events. It pairs with OnRecycle, which removes
        /// the same listeners, and tells the affinity-change child which overlay it belongs to.
        /// </summary>
        public void OnSpawned(IRecycler<GameObject> recylcer)
        {
            m_MainCamera = Camera.main;
            this.AddListeners();
            m_affinityChangeBhv.OnActorSet(this, true);
        }

        /// <summary>
        /// Returns the overlay to a neutral state for reuse. Each held icon gets its own OnRecycle
        /// before going back to its pool. Each dictionary is cleared only after its loop, because a
        /// collection cannot be changed while it is being enumerated.
        /// </summary>
        public void OnRecycle()
        {
            m_dotPanelActive = true;
            m_HealthBar.Deactivate();
            m_StressBar.SetValue(0);
            m_StressBar.Hide();
            m_hoverInfoPanel.SetActive(false);
            ShowModelHighlight(false);
            this.RemoveListeners();
           
            foreach (KeyValuePair<string, TokenIconBhv> tokenIconPair in m_TokenIcons)
            {
                tokenIconPair.Value.OnRecycle();
                m_TokenPoolBhv.Recycle(tokenIconPair.Value.gameObject);
            }
            m_TokenIcons.Clear();
            
            foreach (KeyValuePair<TokenInstance, TokenIconBhv> tokenIconPair in m_variantIcons)
            {
                tokenIconPair.Value.OnRecycle();
                m_TokenPoolBhv.Recycle(tokenIconPair.Value.gameObject);
            }
            m_variantIcons.Clear();

            foreach (KeyValuePair<string, TokenIconBhv> tokenIconPair in m_LinkedTokens)
            {
                tokenIconPair.Value.OnRecycle();
                m_TokenPoolBhv.Recycle(tokenIconPair.Value.gameObject);
            }
            m_LinkedTokens.Clear();
            
            foreach (KeyValuePair<string, DotIconBhv> dotIconPair in m_dotIcons)
            {
                dotIconPair.Value.OnRecycle();
                m_dotPoolBhv.Recycle(dotIconPair.Value.gameObject);
            }
            m_dotIcons.Clear();
            
            // Turn pips have no behaviour to reset, so they are only returned to their pool.
            foreach (GameObject turnIconGo in m_turnIndicatorsSpawned)
            {
                m_turnRemainingIndicatorPool.Recycle(turnIconGo);
            }
            m_turnIndicatorsSpawned.Clear();

            // The affinity child is reset last, after listeners are already removed.
            m_affinityChangeBhv.OnRecycle();
        }

        /// <summary>
        /// Takes the actor's size from its data class, using 1 when there is none, and uses size
        /// minus one as the index into every size list. Each size list must have an entry for every
        /// size an actor can have.
        /// </summary>
        private void ResizeHealthBars()
        {
            // The combat actor behaviour is found by GUID and its ActorBhv is handed to the
            // hitbox.
            CombatActorBhv combatActorBhv = QueryGetCombatActorBhv.Trigger(m_ActorGuid).CombatActorBhv;
            ActorBhv actorBhv = combatActorBhv.GetComponent<ActorBhv>();
            
            ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            m_curSize = 1;
            if (actorInst.ActorDataClass != null)
            {
                m_curSize = actorInst.ActorDataClass.m_Size;
            }

            // Example: m_Size 2 gives index 1, so the health bar, hitbox, highlight and every
            // status tooltip take entry 1. m_Size 0 gives -1, so only the hitbox changes, to entry
            // 0, and the other rects keep their previous sizes.
            int size = m_curSize - 1;
            Vector2 hitboxSizeDelta = m_hitboxSizes[0];
            if (size >= 0)
            {
                m_HealthBarObj.sizeDelta = m_healthBarSizes[size];
                hitboxSizeDelta = m_hitboxSizes[size];
                
                RectTransform highlightRectTransform = m_modelHighlightGroup.GetComponent<RectTransform>();
                highlightRectTransform.sizeDelta = m_modelHighlightSizes[size];
                
                foreach (TextTooltipBhv textTooltipBhv in m_statusBarTooltips)
                {
                    RectTransform rectTransform = textTooltipBhv.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = m_healthBarSizes[size];
                }
            }

            // The hitbox is initialised on every resize, with the fallback size when the index is
            // negative.
            m_characterHitboxBhv.Init(actorBhv, hitboxSizeDelta);

            // Forces the layout to recalculate around the new sizeDelta values.
            UiUtils.RefreshContentFitter(m_HealthBar.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Binds the overlay to an actor. Clearing the cached transform makes ActorTransform
        /// resolve again for the new GUID, and the removal and hover flags start fresh. The closing
        /// forced refresh makes the panel correct right away rather than at the next LateUpdate.
        /// </summary>
        public void Populate(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
            m_ActorTransform = null;
            m_ShouldRemove = false;
            m_dotPanelActive = true;
            m_Hovered = false;
            m_hoverInfoPanel.SetActive(false);

            ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            ResizeHealthBars();

            // Sets the bar sliders from the actor's DisplayedHpPercent before any refresh runs.
            m_HealthBar.ResetSliders(actorInst.DisplayedHpPercent);
            m_StressBar.Init(actorInst);

            // Any team index other than 0 gets the enemy colour.
            if (actorInst.TeamIndex == 0) // hero
            {
                m_DataContextBhv.SetColorValue("highlight_colour", m_heroHighlightColour);
            }
            else
            {
                m_DataContextBhv.SetColorValue("highlight_colour", m_enemyHighlightColour);
            }
            
            // Both pools are initialised before the forced refresh below, which may spawn icons
            // from them.
            m_TokenPoolBhv.Init();
            m_dotPoolBhv.Init();

            this.MarkForRefresh(true);
        }

        /// <summary>
        /// Most handlers registered here only check the actor GUID and call MarkForRefresh(false),
        /// so a burst of events leads to a single Refresh in the next LateUpdate. Three listeners
        /// are registered with explicit priority arguments.
        /// </summary>
        private void AddListeners()
        {
            EventManager.AddListener<EventCombatPresentationStateChanged>(this.HandleCombatPresentationStateChange);
            EventManager.AddListener<EventDebugActorAddToken>(this.HandleEventDebugActorAddToken);
            EventManager.AddListener<EventDebugActorAddBuff>(this.HandleEventDebugActorAddBuff);
            EventManager.AddListener<EventDebugActorAddDot>(this.HandleEventDebugActorAddDot);
            EventManager.AddListener<EventDebugActorAddQuirk>(this.HandleEventDebugActorAddQuirk);
            EventManager.AddListener<EventDebugActorRemoveToken>(this.HandleEventDebugActorRemoveToken);
            EventManager.AddListener<EventDebugActorRemoveBuff>(this.HandleEventDebugActorRemoveBuff);
            EventManager.AddListener<EventDebugActorRemoveDot>(this.HandleEventDebugActorRemoveDot);
            EventManager.AddListener<EventDebugActorRemoveQuirk>(this.HandleEventDebugActorRemoveQuirk);
            EventManager.AddListener<EventDebugActorApplyEffect>(this.HandleEventDebugActorApplyEffect);

            EventManager.AddListener<EventAffinityRelationshipApplied>(this.HandleEventAffinityRelationshipApplied);
            EventManager.AddListener<EventActOutApplied>(this.HandleEventActOutApplied);
            EventManager.AddListener<EventActorChangeClass>(this.HandleEventActorChangeClass);
            EventManager.AddListener<EventActorHealthDamage>(this.HandleEventActorHealthDamage);
            EventManager.AddListener<EventActorHealthHeal>(this.HandleEventActorHealthHeal);
            EventManager.AddListener<EventStressDamage>(this.HandleEventStressDamage);
            EventManager.AddListener<EventStressHeal>(this.HandleEventStressHeal);
            EventManager.AddListener<EventActorDeath>(this.HandleEventActorDeath);
            EventManager.AddListener<EventActorRemove>(this.HandleEventActorRemove, false, 1000);
            EventManager.AddListener<EventHighlightActorTrayToken>(this.HandleEventHighlightActorTrayToken,false ,-1000);
            EventManager.AddListener<EventDehighlightActorTrayToken>(this.HandleEventDehighlightActorTrayToken,false ,-1000);
            EventManager.AddListener<EventActorHealthHealPreview>(this.HandleEventActorHealthHealPreview);
            EventManager.AddListener<EventActorStatsRefreshed>(this.HandleEventActorStatsRefreshed);
            EventManager.AddListener<EventPopTextSpawned>(this.HandleEventPopTextSpawned);
            EventManager.AddListener<EventLanguageFallbacksSet>(this.HandleEventLanguageFallbacksSet);
            
            EventManager.AddListener<QueryHoveredActor>(this.Handle_QueryHoveredActor, false, 1000);

            // The hitbox subscribes too, and the bars' test buttons are wired to the handlers
            // further down.
            m_characterHitboxBhv.AddListeners();
            m_HealthBar.SetTestMinus(HealthBarOnTestMinus);
            m_HealthBar.SetTestPlus(HealthBarOnTestPlus);
            m_StressBar.SetTestMinus(StressBarOnTestMinus);
            m_StressBar.SetTestPlus(StressBarOnTestPlus);
        }

        /// <summary>
        /// Must mirror AddListeners one for one, or a recycled overlay would keep reacting to
        /// events for an actor it no longer shows. The test callbacks are cleared by passing null.
        /// </summary>
        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventCombatPresentationStateChanged>(this.HandleCombatPresentationStateChange);
            EventManager.RemoveListener<EventDebugActorAddToken>(this.HandleEventDebugActorAddToken);
            EventManager.RemoveListener<EventDebugActorAddBuff>(this.HandleEventDebugActorAddBuff);
            EventManager.RemoveListener<EventDebugActorAddDot>(this.HandleEventDebugActorAddDot);
            EventManager.RemoveListener<EventDebugActorAddQuirk>(this.HandleEventDebugActorAddQuirk);
            EventManager.RemoveListener<EventDebugActorApplyEffect>(this.HandleEventDebugActorApplyEffect);
            EventManager.RemoveListener<EventDebugActorRemoveToken>(this.HandleEventDebugActorRemoveToken);
            EventManager.RemoveListener<EventDebugActorRemoveBuff>(this.HandleEventDebugActorRemoveBuff);
            EventManager.RemoveListener<EventDebugActorRemoveDot>(this.HandleEventDebugActorRemoveDot);
            EventManager.RemoveListener<EventDebugActorRemoveQuirk>(this.HandleEventDebugActorRemoveQuirk);
            
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(this.HandleEventAffinityRelationshipApplied);
            EventManager.RemoveListener<EventActOutApplied>(this.HandleEventActOutApplied);
            EventManager.RemoveListener<EventActorChangeClass>(this.HandleEventActorChangeClass);
            EventManager.RemoveListener<EventActorHealthDamage>(this.HandleEventActorHealthDamage);
            EventManager.RemoveListener<EventActorHealthHeal>(this.HandleEventActorHealthHeal);
            EventManager.RemoveListener<EventStressDamage>(this.HandleEventStressDamage);
            EventManager.RemoveListener<EventStressHeal>(this.HandleEventStressHeal);
            EventManager.RemoveListener<EventActorDeath>(this.HandleEventActorDeath);
            EventManager.RemoveListener<EventActorRemove>(this.HandleEventActorRemove);
            EventManager.RemoveListener<EventHighlightActorTrayToken>(this.HandleEventHighlightActorTrayToken);
            EventManager.RemoveListener<EventDehighlightActorTrayToken>(this.HandleEventDehighlightActorTrayToken);
            EventManager.RemoveListener<EventActorHealthHealPreview>(this.HandleEventActorHealthHealPreview);
            EventManager.RemoveListener<EventActorStatsRefreshed>(this.HandleEventActorStatsRefreshed);
            EventManager.RemoveListener<EventPopTextSpawned>(this.HandleEventPopTextSpawned);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(this.HandleEventLanguageFallbacksSet);
           
            EventManager.RemoveListener<QueryHoveredActor>(this.Handle_QueryHoveredActor);
            
            m_characterHitboxBhv.RemoveListeners();
            m_HealthBar.SetTestMinus(null);
            m_HealthBar.SetTestPlus(null);
            m_StressBar.SetTestMinus(null);
            m_StressBar.SetTestPlus(null);
        }

        /// <summary>
        /// Only NEW_ROUND and IDLE queue a refresh here; every other state is ignored.
        /// </summary>
        private void HandleCombatPresentationStateChange(EventCombatPresentationStateChanged evt)
        {
            CombatPresentationState nextState = evt.m_ToState;
            switch (nextState)
            {
                case CombatPresentationState.NEW_ROUND:
                case CombatPresentationState.IDLE:
                    this.MarkForRefresh(false);
                    break;
            }
        }

        /// <summary>
        /// Refreshes when this actor is either the source or the receiver of the added token.
        /// </summary>
        private void HandleEventDebugActorAddToken(EventDebugActorAddToken evt)
        {
            if (this.m_ActorGuid != evt.m_SourceActorGuid && this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorAddBuff(EventDebugActorAddBuff evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorAddDot(EventDebugActorAddDot evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorAddQuirk(EventDebugActorAddQuirk evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorRemoveToken(EventDebugActorRemoveToken evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            
            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorRemoveBuff(EventDebugActorRemoveBuff evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            
            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorRemoveDot(EventDebugActorRemoveDot evt)
        {            
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            this.MarkForRefresh(false);
        }

        private void HandleEventDebugActorRemoveQuirk(EventDebugActorRemoveQuirk evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            
            this.MarkForRefresh(false);
        }

        /// <summary>
        /// Refreshes when this actor is either the source or the target of the effect.
        /// </summary>
        private void HandleEventDebugActorApplyEffect(EventDebugActorApplyEffect evt)
        {
            if (this.m_ActorGuid != evt.m_SourceActorGuid && this.m_ActorGuid != evt.m_TargetActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        /// <summary>
        /// Refreshes when this actor's GUID is in the event's actor list.
        /// </summary>
        private void HandleEventAffinityRelationshipApplied(EventAffinityRelationshipApplied evt)
        {
            if (!ListUtils.Contains(evt.m_ActorGuids, this.m_ActorGuid))
            {
                return;
            }

            this.MarkForRefresh(false);
        }
        
        /// <summary>
        /// Refreshes when this actor performed or received the act-out.
        /// </summary>
        private void HandleEventActOutApplied(EventActOutApplied actOutAppliedEvent)
        {
            if (this.m_ActorGuid != actOutAppliedEvent.m_PerformerActorGuid
                && this.m_ActorGuid != actOutAppliedEvent.m_TargetActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventActorChangeClass(EventActorChangeClass actorChangeClassEvent)
        {
            if (this.m_ActorGuid != actorChangeClassEvent.m_ActorGuid)
            {
                return;
            }

            this.MarkForRefresh(false);
        }

        private void HandleEventActorHealthDamage(EventActorHealthDamage evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            
            this.MarkForRefresh(false);
        }
        
        private void HandleEventActorHealthHeal(EventActorHealthHeal evt)
        {
            if (this.m_ActorGuid != evt.m_ActorGuid)
            {
                return;
            }
            
            this.MarkForRefresh(false);
        }
        
         private void HandleEventStressDamage(EventStressDamage evt)
         {
             if (this.m_ActorGuid != evt.m_ActorGuid)
             {
                 return;
             }
            
             this.MarkForRefresh(false);
         }
        
         private void HandleEventStressHeal(EventStressHeal evt)
         {
             if (this.m_ActorGuid != evt.m_ActorGuid)
             {
                 return;
             }
            
             this.MarkForRefresh(false);
         }
         
        /// <summary>
        /// The health bar is reset to full before a forced refresh. If the actor then fails the
        /// targetable-and-living test, Refresh recycles its icons and hides the living panel right
        /// away.
        /// </summary>
        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {            
            if (this.m_ActorGuid != actorDeathEvent.m_DyingActorGuid)
            {
                return;
            }
            this.m_HealthBar.ResetSliders(1.0f);
            
            this.MarkForRefresh(true);
        }

        /// <summary>
        /// Not filtered by GUID: every overlay strips the removed actor as a source from its
        /// stacked token icons.
        /// </summary>
        private void HandleEventActorRemove(EventActorRemove actorRemoveEvent)
        {
            foreach (KeyValuePair<string, TokenIconBhv> tokenPair in m_TokenIcons)
            {
                tokenPair.Value.RemoveSourceCombatActorBhv(actorRemoveEvent.m_ActorGuid);
            }
        }

        /// <summary>
        /// Highlights only when the event is for this actor.
        /// </summary>
        private void HandleEventHighlightActorTrayToken(EventHighlightActorTrayToken obj)
        {
            if (this.m_ActorGuid == obj.m_actorGuid)
            {
                this.HighlightTokens(obj.m_tokenStrings, obj.m_isIds);
            }
        }

        /// <summary>
        /// Runs for every overlay whatever the event's actor, clearing all token highlights and any
        /// heal preview.
        /// </summary>
        private void HandleEventDehighlightActorTrayToken(EventDehighlightActorTrayToken obj)
        {
            this.DehighlightTokens();
            m_HealthBar.RemoveHealPreview();
        }
        
        /// <summary>
        /// Passes the heal range together with the actor's displayed HP and displayed max HP, so
        /// the preview matches the numbers shown on the bar.
        /// </summary>
        private void HandleEventActorHealthHealPreview(EventActorHealthHealPreview obj)
        {
            if (this.m_ActorGuid == obj.m_ActorGuid)
            {
                ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
                m_HealthBar.AddHealPreview(obj.m_HealthHealMin, obj.m_HealthHealMax, actorInst.DisplayedHp, actorInst.DisplayedHpMax);
            }
        }
        
        private void HandleEventActorStatsRefreshed(EventActorStatsRefreshed obj)
        {
            if (this.m_ActorGuid == obj.m_ActorGuid)
            {
                this.MarkForRefresh(false);
            }
        }

        /// <summary>
        /// Forced so tooltip and label strings are rebuilt at once with the new language fallbacks.
        /// </summary>
        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            this.MarkForRefresh(true);
        }

        /// <summary>
        /// Brings icons in line with pop text as it appears, instead of waiting for the deferred
        /// refresh. Nothing happens for other actors or while an act-out is presenting. Every path
        /// ends by closing the hover panel, so its text is not left out of date.
        /// </summary>
        private void HandleEventPopTextSpawned(EventPopTextSpawned obj)
        {
            if (m_ActorGuid != obj.m_ActorGuid || CombatUiBhv.Instance.IsActOutPresenting)
            {
                return;
            }
            
            ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(obj.m_ActorGuid);
            
            if (obj.m_EffectDisplayType == EffectDisplayType.TOKEN)
            {
                bool tokenExists = false;
                // The filter already keeps only visible instances with this id, so tokenExists is
                // true exactly when the list is non-empty.
                IReadOnlyList<TokenInstance> tokenInstances = actorInst.TokenContainer.GetInstances(tokenInstance =>
                {
                    return tokenInstance.Definition.Id == obj.m_Id && !tokenInstance.IsHidden;
                });
                foreach (TokenInstance tokenInstance in tokenInstances)
                {
                    if (tokenInstance.Definition.Id == obj.m_Id)
                    {
                        tokenExists = true;
                        break;
                    }
                }

                if (tokenExists)
                {
                    SpawnOrRefreshToken(obj.m_Id, tokenInstances);
                }
                else
                {
                    if (m_TokenIcons.ContainsKey(obj.m_Id))
                    {
                        // Passing the icon's own count with no instances makes
                        // FadeOutOrRefreshToken fade the whole stack.
                        FadeOutOrRefreshToken(obj.m_Id, m_TokenIcons[obj.m_Id].GetCount(), null);
                    }
                    else
                    {
                        foreach (TokenInstance tokenInst in tokenInstances)
                        {
                            if (m_variantIcons.ContainsKey(tokenInst))
                            {
                                m_variantIcons[tokenInst].FadeOutToken();
                            }
                        }
                    }
                }
            }
            else if (obj.m_EffectDisplayType == EffectDisplayType.DOT_ADD)
            {
                // The event id is matched against the DoT definition id and also used as the icon
                // key; SpawnDot adds nothing if an icon for that key exists.
                var dots = actorInst.DotContainer.GetInstances(dotInstance =>
                {
                    return dotInstance.Definition.Id == obj.m_Id;
                });
                SpawnDot(obj.m_Id, dots);
            }
            else if (obj.m_EffectDisplayType == EffectDisplayType.DOT_APPLIED)
            { 
                // Here the event id is treated as a tag: every DoT carrying it is passed to the
                // existing icon with that key, if there is one.
                var dots = actorInst.DotContainer.GetInstances(dotInstance =>
                {
                    return ListUtils.Contains(dotInstance.Definition.Tags, obj.m_Id);
                });
                ApplyDot(obj.m_Id, dots);
            }

            this.ExitHoverPanel();
        }

        /// <summary>
        /// Writes the GUID only when this overlay is hovered and the query does not block actor
        /// info; otherwise the field is left alone for another listener to fill.
        /// </summary>
        private void Handle_QueryHoveredActor(QueryHoveredActor query)
        {
            if (this.m_Hovered && !query.m_blockActorInfo)
            {
                query.m_actorGuid = this.ActorGuid;
            }
        }

        /// <summary>
        /// The test change event takes the health delta first and the stress delta second.
        /// </summary>
        private void HealthBarOnTestChange(float value)
        {
            EventTestStatusBarChange.Trigger(m_ActorGuid, value, 0.0f);
            this.MarkForRefresh(false);
        }

        /// <summary>
        /// The step defaults to -1 HP. Example with HpMax 40 and HpRaw 30: shift alone gives -10 (a
        /// quarter of max), the ctrl flag alone gives 1 - 30 = -29 (down to 1 HP), and both give
        /// -30 (down to 0).
        /// </summary>
        private void HealthBarOnTestMinus()
        {
            float value = -1.0f;
            
            var actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            bool ctrl = Keyboard.current[Key.Z].isPressed || Keyboard.current[Key.Z].isPressed;
            bool shift = Keyboard.current[Key.LeftShift].isPressed || Keyboard.current[Key.RightShift].isPressed;
            if (ctrl && shift)
            {
                value = -actorInst.HpRaw;
            }
            else if (ctrl)
            {
                value = 1.0f - actorInst.HpRaw;
            }
            else if (shift)
            {
                value = actorInst.HpMax * -0.25f;
            }

            HealthBarOnTestChange(value);
        }
        /// <summary>
        /// The step defaults to +1 HP. Ctrl fills to max and wins over shift; shift alone adds a
        /// quarter of max, so HpMax 40 gives +10.
        /// </summary>
        private void HealthBarOnTestPlus()
        {
            float value = 1.0f;
            
            var actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
            bool ctrl = Keyboard.current[Key.LeftCtrl].isPressed || Keyboard.current[Key.RightCtrl].isPressed;
            bool shift = Keyboard.current[Key.LeftShift].isPressed || Keyboard.current[Key.RightShift].isPressed;
            if (ctrl)
            {
                value = actorInst.HpMax - actorInst.HpRaw;
            }
            else if (shift)
            {
                value = actorInst.HpMax * 0.25f;
            }

            HealthBarOnTestChange(value);
        }
        private void StressBarOnTestChange(float value)
        {
            EventTestStatusBarChange.Trigger(m_ActorGuid, 0.0f, value);
            this.MarkForRefresh(false);
        }

        /// <summary>
        /// The stress step is 1, or 8 with shift held.
        /// </summary>
        private void StressBarOnTestMinus()
        {
            bool shift = Keyboard.current[Key.LeftShift].isPressed || Keyboard.current[Key.RightShift].isPressed;
            float value = (shift) ? -8f : -1f;
            StressBarOnTestChange(value);
        }
        private void StressBarOnTestPlus()
        {
            bool shift = Keyboard.current[Key.LeftShift].isPressed || Keyboard.current[Key.RightShift].isPressed;
            float value = (shift) ? 8f : 1f;
            StressBarOnTestChange(value);
        }
        /// <summary>
        /// Asks the query system for the actor's transform; the result may be null, which
        /// ActorTransform handles.
        /// </summary>
        private static Transform FindActorTransform(uint actorGuid)
        {
            var query = QueryActorTransform.Trigger(actorGuid, null); 
            return query.Transform;
        }

        /// <summary>
        /// Brings stacked and variant token icons in line with the visible instances.
        /// newTokenCounts starts as the live count per id, each existing icon's count is
        /// subtracted, and any positive remainder means tokens were added. Example: an icon showing
        /// 3 of an id that now has 1 records 2 to fade and leaves -2, so nothing is spawned. An
        /// icon showing 1 when 3 are live leaves +2, so the icon is refreshed with all 3 instances.
        /// </summary>
        private void RefreshTokens(IReadOnlyList<TokenInstance> tokenInstances, bool forced)
        {
            // Refresh tokens and their tokencounts
            var sortedTokenInstances = new Dictionary<string, List<TokenInstance>>();
            foreach (TokenInstance tokenInstance in tokenInstances)
            {
                if (m_variantIcons.ContainsKey(tokenInstance))
                {
                    continue;
                }
                // Variant instances are left out, so their ids are not counted against stacked
                // icons.
                DictionaryUtils.GuaranteeValue(sortedTokenInstances, tokenInstance.Definition.Id).Add(tokenInstance);
            }
            
            
            // This details the number of tokens of each ID currently applied
            Dictionary<string, int> newTokenCounts = new Dictionary<string, int>();
            foreach (KeyValuePair<string, List<TokenInstance>> pair in sortedTokenInstances)
            {
                newTokenCounts.Increment(pair.Key, pair.Value.Count);
            }

            // This tracks the number of tokens of each ID that were removed
            Dictionary<string, int> tokensToFadeOut = new Dictionary<string, int>();
            foreach (KeyValuePair<string, TokenIconBhv> pair in m_TokenIcons)
            {
                // A count missing from newTokenCounts comes back through the TryGetValue
                // extension, and the loop treats that result as the new count.
                int newCount = newTokenCounts.TryGetValue(pair.Key);
                int oldCount = pair.Value.GetCount();
                if (oldCount > newCount)
                {
                    tokensToFadeOut[pair.Key] = oldCount - newCount;
                }

                if (oldCount > 0)
                {
                    newTokenCounts.Decrement(pair.Key, oldCount);
                }
            }

            var canSpawn = true;
            // We haven't finished our popText and so if we refresh then we'll get a notch or something appear before the text has displayed
            if (!forced)
            {
                // Unless forced, spawning waits while pop text is paused or showing, and the dirty
                // flag is set again so a later LateUpdate retries. Fades below still run during
                // this wait.
                if (PopTextManager.Instance.GetHasPauseRequests() || PopTextManager.Instance.IsPopTextDisplaying(true))
                {
                    canSpawn = false;
                    if (newTokenCounts.Count > 0)
                    {
                        m_MarkForRefresh = true;
                    }
                }
            }
            if (canSpawn)
            {
                // Spawn new token icons
                foreach (KeyValuePair<string, int> pair in newTokenCounts)
                {
                    if (pair.Value > 0)
                    {
                        SpawnOrRefreshToken(pair.Key, sortedTokenInstances.TryGetValue(pair.Key));
                    }
                }
            }

            // Fade out old tokens
            foreach (KeyValuePair<string, TokenIconBhv> pair in m_TokenIcons)
            {
                int fadeOutTokenCount = tokensToFadeOut.TryGetValue(pair.Key);
                if (fadeOutTokenCount > 0)
                {
                    FadeOutOrRefreshToken(pair.Key, fadeOutTokenCount, sortedTokenInstances.TryGetValue(pair.Key));
                }
            }
            
            // A variant icon fades once its exact instance is no longer in the visible list.
            foreach (KeyValuePair<TokenInstance, TokenIconBhv> variantTokenIconPair in m_variantIcons)
            {
                if (!ListUtils.Contains(tokenInstances, variantTokenIconPair.Key))
                {
                    variantTokenIconPair.Value.FadeOutToken();
                }
            }
            
            // Handle healthNotch
            float minRemoveConditionValue = 0.0f;
            foreach (TokenInstance tokenInstance in tokenInstances)
            {
                if (tokenInstance.HasRemoveConditions)
                {
                    if (tokenInstance.RemoveAllConditions != null)
                    {
                        foreach (ConditionVariableInstance c in tokenInstance.RemoveAllConditions)
                        {
                            minRemoveConditionValue = Mathf.Max(c.ConditionNumber, minRemoveConditionValue);
                        }
                    }

                    if (tokenInstance.RemoveAnyConditions != null)
                    {
                        foreach (ConditionVariableInstance cvi in tokenInstance.RemoveAnyConditions)
                        {
                            minRemoveConditionValue = Mathf.Max(cvi.ConditionNumber, minRemoveConditionValue);
                        }
                    }
                }
            }

            bool hasRemoveCondition = minRemoveConditionValue > 0.0f;
            m_healthNotch.gameObject.SetActive(hasRemoveCondition);

            if (hasRemoveCondition)
            {
                Vector2 parentScrollSize = m_healthNotch.parent.GetComponent<RectTransform>().rect.size;
                Vector2 notchAnchoredPos = m_healthNotch.anchoredPosition;
                // The value is used as a fraction of the parent's width: 0.5 on a parent 200 units
                // wide puts the notch at x = 100.
                notchAnchoredPos.x = parentScrollSize.x * minRemoveConditionValue;
                m_healthNotch.anchoredPosition = notchAnchoredPos;
            }
        }

        /// <summary>
        /// Resources with variant sprites get one icon per instance, refreshed if it already
        /// exists; others get one stacked icon per id that is refreshed or spawned. New icons are
        /// spawned under the pool's own transform.
        /// </summary>
        public void SpawnOrRefreshToken(string tokenId, IReadOnlyList<TokenInstance> tokenInstances)
        {
            ResourceToken resource = Singleton<ResourceDatabaseTokens>.Instance.GetResource(tokenId);

            if (resource.m_variantSprites.Count > 0)
            {
                foreach (TokenInstance tokenInstance in tokenInstances)
                {
                    if (m_variantIcons.ContainsKey(tokenInstance))
                    {
                        m_variantIcons[tokenInstance].Refresh(tokenInstance);
                        continue;
                    }

                    GameObject iconGo = m_TokenPoolBhv.Spawn(m_TokenPoolBhv.transform);
                    TokenIconBhv iconBhv = iconGo.GetComponent<TokenIconBhv>();
                    iconBhv.TokenId = tokenId;
                    // The sprite is chosen by the source actor's GUID modulo the number of
                    // variants. For example, source GUID 7 with 3 variant sprites picks index 1,
                    // so tokens from different sources can look different.
                    int spriteIdx = (int) tokenInstance.SourceActorGuid % resource.m_variantSprites.Count;
                    iconBhv.IconSprite = resource.m_variantSprites[spriteIdx];
                    iconBhv.Populate(this, tokenInstance);
                    
                    m_variantIcons.Add(tokenInstance, iconBhv);
                }
            }
            else
            {
                // Refresh
                if (m_TokenIcons.ContainsKey(tokenId))
                {
                    m_TokenIcons[tokenId].Refresh(tokenInstances);
                    return;
                }
    
                // Spawn
                GameObject iconGo = m_TokenPoolBhv.Spawn(m_TokenPoolBhv.transform);
                TokenIconBhv iconBhv = iconGo.GetComponent<TokenIconBhv>();
                iconBhv.IconResource = resource;
                iconBhv.Populate(this, tokenInstances);
                
                m_TokenIcons.Add(tokenId, iconBhv);
            }

        }

        /// <summary>
        /// Returns the existing icon when the id is already linked, without changing its sprite;
        /// otherwise spawns one and records it under the id.
        /// </summary>
        public TokenIconBhv SpawnLinkedToken(string tokenId, Sprite sprite)
        {
            TokenIconBhv iconBhv = null;
            if (!m_LinkedTokens.ContainsKey(tokenId))
            {
                GameObject iconGo = m_TokenPoolBhv.Spawn(m_TokenPoolBhv.transform);
                iconBhv = iconGo.GetComponent<TokenIconBhv>();
                
                iconBhv.PopulateLinked(this, tokenId);
                iconBhv.TokenId = tokenId;
                iconBhv.IconSprite = sprite;

                m_LinkedTokens.Add(tokenId, iconBhv);
            }
            else
            {
                iconBhv = m_LinkedTokens[tokenId];
            }

            return iconBhv;
        }

        /// <summary>
        /// If instances are given and the icon holds at least as many tokens as are being removed,
        /// the icon is refreshed to the remaining instances. Otherwise an active icon fades out. An
        /// id with no stacked icon is ignored.
        /// </summary>
        public void FadeOutOrRefreshToken(string tokenId, int numberOfTokensToRemove, IReadOnlyList<TokenInstance> tokenInstances)
        {
            TokenIconBhv tokenIconBhv = m_TokenIcons.TryGetValue(tokenId);
            if (tokenIconBhv != null)
            {
                if (tokenInstances != null && tokenIconBhv.GetCount() >= numberOfTokensToRemove)
                {
                    tokenIconBhv.Refresh(tokenInstances);
                }
                else if (tokenIconBhv.gameObject.activeSelf)
                {
                    tokenIconBhv.FadeOutToken();
                }
            }
        }

        /// <summary>
        /// Called back by token icons. The owning collection is found in this order: linked ids
        /// when isLinked is set, then stacked icons by TokenId, then a reference search of the
        /// variant icons. The icon is then reset and returned to the pool.
        /// </summary>
        public void RecycleToken(TokenIconBhv tokenBhv, bool isLinked)
        {
            string tokenId = "lung_inflate";
            // Recycling an icon whose TokenId equals this literal also hides the health notch.
            if (string.Compare(tokenBhv.TokenId, tokenId) == 0)
            {
                m_healthNotch.gameObject.SetActive(false);
            }

            if (isLinked)
            {
                m_LinkedTokens.Remove(tokenBhv.TokenId);
            }
            else if (m_TokenIcons.ContainsKey(tokenBhv.TokenId))
            {
                m_TokenIcons.Remove(tokenBhv.TokenId);
            }
            else
            {
                TokenInstance variantToken = null;
                foreach (KeyValuePair<TokenInstance, TokenIconBhv> pair in m_variantIcons)
                {
                    if (pair.Value == tokenBhv)
                    {
                        variantToken = pair.Key;
                        break;
                    }
                }

                if (variantToken != null)
                {
                    m_variantIcons.Remove(variantToken);
                }
                
            }
            tokenBhv.OnRecycle();
            m_TokenPoolBhv.Recycle(tokenBhv.gameObject);
        }

        /// <summary>
        /// Called back by DoT icons; removes the icon's type entry and returns the icon to the DoT
        /// pool.
        /// </summary>
        public void RecycleDot(string type, DotIconBhv dotBhv)
        {
            m_dotIcons.Remove(type);
            dotBhv.OnRecycle();
            m_dotPoolBhv.Recycle(dotBhv.gameObject);
        }

        /// <summary>
        /// Shows real values when health is enabled and a grey bar when the actor is only
        /// targetable; otherwise hides the bar.
        /// </summary>
        private void RefreshHealthStatusBar(bool isHealthEnabled, float hp, float hpMax, bool isTargetable)
        {
            if (isHealthEnabled)
            {
                m_HealthBar.SetActive();
                m_HealthBar.SetValue(hp, hpMax);
            }
            else if (isTargetable)
            {
                m_HealthBar.SetActive();
                m_HealthBar.SetGreyBar();
            }
            else
            {
                m_HealthBar.Deactivate();
            }
        }

        /// <summary>
        /// The stress bar appears only when max stress is above zero, and its value is truncated to
        /// an int.
        /// </summary>
        private void RefreshStressStatusBar(float stress, float stressMax)
        {
            if (stressMax > 0.0f)
            {
                m_StressBar.Activate();
                m_StressBar.SetValue((int)stress);
            }
            else
            {
                m_StressBar.Hide();
            }
        }

        /// <summary>
        /// Builds one text per tooltip. The text has either a health line or a class-specific
        /// label, looked up by the class id plus a suffix and used only if it exists, and then a
        /// stress line with a threshold label when the actor's stress max stat is positive.
        /// </summary>
        private void PopulateStatusBarTooltips(IReadOnlyActorInstance actorInstance)
        {
            foreach (TextTooltipBhv tooltip in m_statusBarTooltips)
            {
                StringBuilder sb = new StringBuilder();
                
                if (actorInstance.GetIsHealthEnabled())
                {
                    sb.Append(string.Format(Singleton<Localization>.Instance.GetString("status_bar_health", true), actorInstance.DisplayedHp, actorInstance.DisplayedHpMax));
                }
                else if (actorInstance.GetIsTargetable())
                {
                    string altText = Singleton<Localization>.Instance.TryGetString(actorInstance.ActorDataClass.Id + "_status_bar_tooltip_label", false);
                    if (!string.IsNullOrEmpty(altText))
                    {
                        sb.Append(altText);
                    }
                }

                if (actorInstance.GetClampedStatValue(ActorStatType.STRESS_MAX) > 0.0f)
                {
                    sb.AppendLine();
                    float stressPercent = actorInstance.Stress / actorInstance.StressMax;
                    sb.Append(string.Format(Singleton<Localization>.Instance.GetString("status_bar_stress", true), (int)actorInstance.Stress, (int)actorInstance.StressMax));

                    var stressPercentageThresholds = RulesManager.GetRules<AffinityRules>().StressPercentageThresholds;
                    // Expects thresholds in ascending order and keeps the last index whose
                    // threshold the stress fraction reaches, stopping at the first one above it.
                    // Example: thresholds 0.25, 0.5, 0.75 and a stress fraction of 0.6 give index
                    // 1 and key stress_threshold_1_label. Below the first threshold the index
                    // stays -1, and that label is shown only if the localization has it.
                    int thresholdIdx = -1;
                    for (int tIdx = 0; tIdx < stressPercentageThresholds.Count; tIdx++)
                    {
                        float curThreshold = stressPercentageThresholds[tIdx];
                        if (stressPercent >= curThreshold)
                        {
                            thresholdIdx = tIdx;
                        }
                        else
                        {
                            break;
                        }
                    }

                    string stressThresholdText = Singleton<Localization>.Instance.TryGetString($"stress_threshold_{thresholdIdx}_label", false);
                    if (!string.IsNullOrEmpty(stressThresholdText))
                    {
                        sb.AppendLine();
                        sb.Append(stressThresholdText);
                    }
                }

                // The text is applied through a post-start callback, so a tooltip that has not
                // started yet still gets it. Each iteration's lambda captures its own builder.
                tooltip.AddPostStartCallback(() =>
                {
                    tooltip.Populate(sb.ToString());
                });
            }
        }
        
        /// <summary>
        /// Shows a fixed slot when at least one buff meets its tag requirements. If none does, the
        /// slot can still show when the actor's statuses meet the slot's status requirements;
        /// otherwise it is hidden.
        /// </summary>
        private void RefreshBuffs(IReadOnlyList<BuffInstance> buffInsts, bool[] statuses)
        {
            // A slot with no required tags never matches on tags.
            bool meetsIconTagRequirements(BuffIconBhv iconBhv, BuffInstance buffInst)
            {
                if (iconBhv.RequiredTagCount == 0)
                    return false;

                BuffDefinition definition = buffInst.Definition;
                if (definition == null) return false;
                var buffTags = definition.Tags;
                if (buffTags == null || buffTags.Count == 0) return false;

                // Counts the buff tags that the slot requires and demands an exact match with the
                // required count. Example: required {a, b} and buff tags {a, b, c} give 2 of 2 and
                // pass, while buff tags {a} give 1 of 2 and fail.
                int tagsMetCount = 0;
                foreach (string tag in buffTags)
                {
                    if (iconBhv.HasTagRequirement(tag))
                        tagsMetCount++;
                }
                return tagsMetCount == iconBhv.RequiredTagCount;
            }

            bool meetsIconStatusTypeRequirements(BuffIconBhv iconBhv, bool[] statusBools)
            {
                if (iconBhv.RequiredStatusTypeCount == 0)
                    return false;

                int requirementsMet = 0;
                // Each index of the status array is read as the ActorStatusType with that index;
                // the count must equal the number of required status types.
                for (int i = 0; i < statusBools.Length; i++)
                {
                    ActorStatusType curStatus = CustomEnum<ActorStatusType>.Cast(i);
                    if (statusBools[i] && iconBhv.HasStatusTypeRequirement(curStatus))
                    {
                        requirementsMet++;
                    }
                }

                return requirementsMet == iconBhv.RequiredStatusTypeCount;
            }

            for (int i = 0; i < m_BuffIcons.Count; i++)
            {
                var info = m_BuffIcons[i];
                var buffIconBhv = info.GetComponent<BuffIconBhv>();
                
                List<BuffInstance> validBuffInstances = new List<BuffInstance>();
                
                // Check instance tag requirements
                foreach (BuffInstance buffInstance in buffInsts)
                {
                    if (meetsIconTagRequirements(buffIconBhv, buffInstance))
                    {
                        validBuffInstances.Add(buffInstance);
                    }
                }
                
                // Check status type requirements
                if (validBuffInstances.Count <= 0)
                {
                    if (!meetsIconStatusTypeRequirements(buffIconBhv, statuses))
                    {
                        info.SetActive(false);
                        continue;
                    }
                }

                // A slot shown through statuses alone gets an empty buff list in Init.
                info.SetActive(true);
                BuffTooltipDisplayType displayType = BuffTooltipDisplayType.Combined;
                buffIconBhv.Init(this, validBuffInstances, displayType);
            }
        }

        /// <summary>
        /// The plain refresh applies the flag to the DoT panel. When the panel is enabled, DoTs are
        /// rebuilt again directly, because Refresh skips them in some presentation states.
        /// </summary>
        public void SetDOTPanelActive(bool active)
        {
            m_dotPanelActive = active;
            this.Refresh();
            if (active)
            {
                IReadOnlyActorInstance actorInst = LibraryActors.LibraryActorsInstance.GetReadOnlyLibraryElement(m_ActorGuid);
                if (actorInst != null)
                {
                    RefreshDots(actorInst.ReadOnlyDotContainer.GetVisibleInstances());
                }
            }
        }

        /// <summary>
        /// Groups visible DoTs by type and spawns icons only for types that have none yet; existing
        /// icons are not updated here. Types no longer present get RemoveDot. The hover text gets
        /// one block per type, read with the current individual-versus-combined preference.
        /// </summary>
        private void RefreshDots(IReadOnlyList<DotInstance> dotInsts)
        {
            Dictionary<string, List<DotInstance>> sortedDots = new Dictionary<string, List<DotInstance>>();
            foreach(var inst in dotInsts)
            {
                string dotType = inst.Definition.m_Type;
                if (sortedDots.ContainsKey(dotType))
                {
                    sortedDots[dotType].Add(inst);
                }
                else
                {
                    sortedDots[dotType] = new List<DotInstance>();
                    sortedDots[dotType].Add(inst);
                }
            }
            
            foreach(var sortedDot in sortedDots)
            {
                var type = sortedDot.Key;
                SpawnDot(type, sortedDot.Value);
            }
        
            // Update stale dots
            foreach (var dotIcon in m_dotIcons)
            {
                if (!sortedDots.ContainsKey(dotIcon.Key))
                {
                    dotIcon.Value.RemoveDot();
                }
            }

            //tooltip
            StringBuilder sb = new StringBuilder();
            foreach (IReadOnlyList<DotInstance> entry in sortedDots.Values)
            {
                bool concatenate = !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DOTS_INDIVIDUAL);
                sb.AppendLine(DotTooltipBhv.MakeTooltipText(entry, concatenate));
            }

            m_dotHoverString = sb.ToString();
        }

        /// <summary>
        /// Does nothing when an icon for the type exists. The error log fires when the pool is
        /// inactive in the hierarchy, but the icon is spawned anyway.
        /// </summary>
        private void SpawnDot(string dotType, IReadOnlyList<DotInstance> dotInstances)
        {
            if (!m_dotIcons.ContainsKey(dotType))
            {
                if (!m_dotPoolBhv.gameObject.activeInHierarchy)
                {
                    Debug.LogError(
                        $"SpawnDot: m_dotPoolBhv is not activeInHierarchy so spawned dot is not going to animate and stay invisible");
                }
                GameObject dotIconGo = m_dotPoolBhv.Spawn(m_dotPoolBhv.transform);
                DotIconBhv dotIconBhv = dotIconGo.GetComponent<DotIconBhv>();
                ResourceDot dotResource = m_DotResourceDatabase.GetResource(dotType);
                dotIconBhv.Init(this, m_ActorGuid, dotType, dotResource.m_DotSprite);
                dotIconBhv.AddDot(dotInstances);
                m_dotIcons.Add(dotType, dotIconBhv);
            }
        }

        /// <summary>
        /// Only passes instances to an existing icon; missing types are ignored.
        /// </summary>
        private void ApplyDot(string dotType, IReadOnlyList<DotInstance> dotInstances)
        {
            if (m_dotIcons.ContainsKey(dotType))
            {
                m_dotIcons[dotType].ApplyDot(dotInstances);
            }
        }

        /// <summary>
        /// Counts how often this actor appears in the turn order: [5, 3, 5] for GUID 5 gives 2. The
        /// pips are not changed until the next Refresh or DecrementTurnsRemaining.
        /// </summary>
        public void SetTurnsRemaining(List<uint> turnOrder)
        {
            m_turnsRemaining = 0;
            for(int i = 0; i < turnOrder.Count; i++)
            {
                if (turnOrder[i] == m_ActorGuid)
                {
                    m_turnsRemaining++;
                }
            }
        }

        /// <summary>
        /// Spawns or pops pips until their count equals m_turnsRemaining. A zero or negative value
        /// empties the list.
        /// </summary>
        private void RefreshTurnIndicators()
        {
            if (m_turnsRemaining != m_turnIndicatorsSpawned.Count)
            {
                while (m_turnIndicatorsSpawned.Count < m_turnsRemaining)
                {
                    m_turnIndicatorsSpawned.Add(m_turnRemainingIndicatorPool.Spawn(m_turnRemainingIndicatorPool.transform));
                }

                while (m_turnIndicatorsSpawned.Count > m_turnsRemaining)
                {
                    var indicatorGo  = m_turnIndicatorsSpawned.Pop();
                    m_turnRemainingIndicatorPool.Recycle(indicatorGo);
                }
            }
        }

        /// <summary>
        /// Sets the "blessed_icon" data context flag only from whether a modifier exists.
        /// </summary>
        private void RefreshBossModifier(BossModifierDefinition bossModifier)
        {
            bool hasModifier = bossModifier != null;
            m_DataContextBhv.SetBoolValue("blessed_icon", hasModifier);
        }
        
        /// <summary>
        /// Unlike SetTurnsRemaining, this updates the pips at once.
        /// </summary>
        public void DecrementTurnsRemaining()
        {
            m_turnsRemaining--;
            this.RefreshTurnIndicators();
        }

        /// <summary>
        /// A forced call refreshes now and lets RefreshTokens spawn icons even while pop text
        /// shows; otherwise the refresh waits for LateUpdate.
        /// </summary>
        public void MarkForRefresh(bool forceNow)
        {
            if (forceNow)
            {
                Refresh(forceNow);
            }
            else
            {
                m_MarkForRefresh = true;
            }
        }

        /// <summary>
        /// An actor counts as alive only if it exists in the library, is targetable and is living.
        /// For a living actor the health bar always updates, while stress, tokens and DoTs update
        /// only in the states listed below, and in START_TURN only on a forced refresh. Otherwise
        /// turn pips, stacked and variant token icons and DoT icons go back to their pools, while
        /// linked tokens are kept.
        /// </summary>
        private void Refresh(bool forced = false)
        {
            m_MarkForRefresh = false;
            
            IReadOnlyActorInstance actorInst = LibraryActors.LibraryActorsInstance.GetReadOnlyLibraryElement(m_ActorGuid);
            bool isAlive = actorInst != null && actorInst.GetIsTargetable() && actorInst.IsLiving;
            if (isAlive)
            {
                RefreshHealthStatusBar(actorInst.GetIsHealthVisible(), actorInst.DisplayedHp, actorInst.DisplayedHpMax, actorInst.GetIsTargetable());
                var curState = QueryCombatPresentationState.Trigger().CurrentState;
                    
                switch (curState)
                {
                    case CombatPresentationState.NEW_ROUND:
                    case CombatPresentationState.BEFORE_TURN:
                    case CombatPresentationState.IDLE:
                    case CombatPresentationState.END_TURN:
                    case CombatPresentationState.AFTER_TURN:
                    case CombatPresentationState.APPLY_SKILL:
                        this.RefreshStressStatusBar(actorInst.Stress, actorInst.StressMax);
                        this.RefreshTokens(actorInst.ReadOnlyTokenContainer.GetVisibleInstances(), forced);
                        this.RefreshDots(actorInst.ReadOnlyDotContainer.GetVisibleInstances());
                        break;
                    case CombatPresentationState.START_TURN:
                        if (forced)
                        {
                            this.RefreshStressStatusBar(actorInst.Stress, actorInst.StressMax);
                            this.RefreshTokens(actorInst.ReadOnlyTokenContainer.GetVisibleInstances(), forced);
                            this.RefreshDots(actorInst.ReadOnlyDotContainer.GetVisibleInstances());
                        }
                        break;
                }
                // Tooltips, buff slots, turn pips and the boss flag update whatever the
                // presentation state.
                this.PopulateStatusBarTooltips(actorInst);
                    
                this.RefreshBuffs(actorInst.ReadOnlyBuffContainer.GetInstances(), actorInst.Statuses);
                this.RefreshTurnIndicators();
                this.RefreshBossModifier(actorInst.BossModifier);
                
                // Resizes only when the data class's size differs from the size last applied, for
                // example after a class change.
                if (actorInst.ActorDataClass != null && m_curSize != actorInst.ActorDataClass.m_Size)
                {
                    ResizeHealthBars();
                }
            }
            else
            {
                foreach (GameObject turnIconGo in m_turnIndicatorsSpawned)
                {
                    m_turnRemainingIndicatorPool.Recycle(turnIconGo);
                }

                m_turnIndicatorsSpawned.Clear();
                    
                foreach(KeyValuePair<string, TokenIconBhv> tokenBhv in m_TokenIcons)
                {
                    tokenBhv.Value.OnRecycle();
                    m_TokenPoolBhv.Recycle(tokenBhv.Value.gameObject);
                }
                m_TokenIcons.Clear();

                foreach (KeyValuePair<TokenInstance, TokenIconBhv> tokenBhv in m_variantIcons)
                {
                    tokenBhv.Value.OnRecycle();
                    m_TokenPoolBhv.Recycle(tokenBhv.Value.gameObject);
                }
                m_variantIcons.Clear();
                
                foreach (var dotIcon in m_dotIcons)
                {
                    dotIcon.Value.OnRecycle();
                    m_dotPoolBhv.Recycle(dotIcon.Value.gameObject);
                }

                m_dotIcons.Clear();
            }

            // When the living panel is inactive and the DoT panel is active, both are left as they
            // are.
            if (!m_LivingPanelGO.activeSelf && m_DotPanel.activeSelf)
            {
                return;
            }

            m_LivingPanelGO.SetActive(isAlive);
            // The DoT panel also depends on the flag set by SetDOTPanelActive.
            m_DotPanel.SetActive(isAlive && m_dotPanelActive);
        }

        public bool GetShouldRemove()
        {
            return this.m_ShouldRemove;
        }

        public void SetShouldRemove()
        {
            this.m_ShouldRemove = true;
        }

        /// <summary>
        /// Runs after other Update calls, so the actor has already moved this frame. The actor's
        /// offset position is projected to the screen, only its x is turned into the parent's local
        /// space, and y is fixed to the local offset. The null camera argument is the form used for
        /// screen-space overlay canvases. A pending refresh then runs if CanRefresh allows it.
        /// </summary>
        private void LateUpdate()
        {
            if (this.GetShouldRemove())
            {
                return;
            }

            // Reading ActorTransform can itself mark the overlay for removal when the lookup
            // fails.
            if (ActorTransform == null)
            {
                return;
            }
            
            Vector2 screenPoint = m_MainCamera.WorldToScreenPoint(ActorTransform.position + m_WorldspaceOffset);
            
            RectTransform parentRect = transform.parent as RectTransform;
            Vector2 pointTest = new Vector2(screenPoint.x, 0);
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, pointTest, null, out Vector2 localPoint))
            {
                RectTransform thisRect = transform as RectTransform;
                localPoint.y = m_LocalYOffset;
                thisRect.anchoredPosition = localPoint;
            }

            if (m_MarkForRefresh && CanRefresh)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Fills the shared tooltip text from the DoT hover string but opens the panel only when
        /// that text is non-empty. It also sets "blessed_color" to clear, clears the DoT icons and
        /// plays the mouseover sound.
        /// </summary>
        public void TriggerHoverPanel()
        {
            m_DataContextBhv.SetColorValue("blessed_color", Color.clear);
            m_DataContextBhv.SetStringValue("info_tooltip_text", m_dotHoverString);
            if (!string.IsNullOrEmpty(m_dotHoverString))
            {
                m_hoverInfoPanel.SetActive(true);
            }

            foreach (DotIconBhv dotIconBhv in m_dotIcons.Values)
            {
                dotIconBhv.SetIconClear();
            }
            
            AudioMgr.Instance.Play(AudioPathsBhv.Mouseover);
        }
        
        /// <summary>
        /// Undoes TriggerHoverPanel and sets the boss flag again from the actor's current modifier,
        /// which needs the actor to still be in the library.
        /// </summary>
        public void ExitHoverPanel()
        {
            m_DataContextBhv.SetColorValue("blessed_color", Color.white);
            m_hoverInfoPanel.SetActive(false);
            m_DataContextBhv.SetStringValue("info_tooltip_text", string.Empty);

            foreach (DotIconBhv dotIconBhv in m_dotIcons.Values)
            {
                dotIconBhv.RestoreIconColour();
            }

            IReadOnlyActorInstance actorInst = LibraryActors.LibraryActorsInstance.GetReadOnlyLibraryElement(m_ActorGuid);
            RefreshBossModifier(actorInst.BossModifier);
        }

        /// <summary>
        /// When isIds is set the strings are looked up as token ids; otherwise an icon lights up if
        /// its token definition shares any tag with them. Only stacked icons are considered.
        /// </summary>
        public void HighlightTokens(IReadOnlyList<string> tokenStrings, bool isIds)
        {
            if (isIds)
            {
                foreach (string tokenIdToFind in tokenStrings)
                {
                    if (m_TokenIcons.ContainsKey(tokenIdToFind))
                    {
                        m_TokenIcons[tokenIdToFind].Highlight(true);
                    }
                }
            }
            else
            {
                foreach (var tokenIconPair in m_TokenIcons)
                {
                    TokenDefinition tokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(tokenIconPair.Value.TokenId);
                    if (tokenDefinition != null && ListUtils.ContainsAny(tokenStrings, tokenDefinition.Tags))
                    {
                        tokenIconPair.Value.Highlight(true);
                    }
                }
            }
        }

        public void DehighlightTokens()
        {
            foreach (KeyValuePair<string, TokenIconBhv> pair in m_TokenIcons)
            {
                pair.Value.Highlight(false);
            }
        }

        /// <summary>
        /// Changes only the canvas group's alpha, so the highlight stays active while hidden.
        /// </summary>
        public void ShowModelHighlight(bool active)
        {
            m_modelHighlightGroup.alpha = active ? 1 : 0;
        }

        public void ForceUpdateHealthBar()
        {
            m_HealthBar.ForceUpdateStatusBar();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_Hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_Hovered = false;
        }

        /// <summary>
        /// Selection goes through a coroutine on this behaviour, so it happens after the helper's
        /// wait rather than in this call.
        /// </summary>
        public void SetAsSelectedGameObject()
        {
            StartCoroutine(CommonUiBhv.WaitThenSelect(m_characterHitboxBhv.gameObject));
        }
        
        public void ToggleMoreInfo(bool active)
        {
            m_characterHitboxBhv.ToggleMoreInfo(active);
        }

        public GameObject GetHitboxObj()
        {
            return m_characterHitboxBhv.gameObject;
        }
    }
}
