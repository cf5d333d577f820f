/*
 * Shows one token type on an actor's info panel, in one of three ways: as a stack built from a
 * list of token instances, with pips for the extra count; from a single instance; or as a linked
 * copy spawned on the source actor's panel. IconResource must be set before any Populate or
 * Refresh call, because those look up the token's resource data by TokenId. Fades play through one
 * PlayableDirector, whose stopped callback is swapped to match the fade direction. A finished
 * fade-out hands the icon back to its parent panel through RecycleToken. Hovering rims the source
 * actors gathered during Refresh and highlights the linked icon, which follows this icon's fades
 * and highlights.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Assets.Code.Actor.Queries;
using Assets.Code.Actor;
using Assets.Code.Combat.Queries;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Token;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Audio.Events;



namespace Assets.Code.UI
{
    public class TokenIconBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// A token definition must carry this tag for OnConsumedAudioSignal to play the consumed
        /// sound; the gained and lost sounds do not check it.
        /// </summary>
        private const string TAG_SFX_CONSUME = "sfx_consume";

        public String TokenId { get; set; }
        /// <summary>
        /// Setter only. It sets both TokenId and the sprite from one resource, and the resource's
        /// name becomes the id used for every later database and library lookup.
        /// </summary>
        public ResourceToken IconResource { set
            {
                TokenId = value.name;
                IconSprite = value.m_TokenSprite;
            }
        }
        /// <summary>
        /// The sprite is stored in the data context under the "icon_sprite" key rather than in a
        /// field, so the getter returns whatever was last bound there.
        /// </summary>
        public Sprite IconSprite
        {
            get { return m_DataContextBhv.GetSpriteValue("icon_sprite"); }
            set { m_DataContextBhv.SetSpriteValue("icon_sprite", value); }
        }

        /// <summary>
        /// Read from the icon container's current rect, so it reflects the layout at the moment it
        /// is read.
        /// </summary>
        public Vector2 BaseIconDimensions
        {
            get 
            { 
                Rect rect = m_IconTransform.rect;
                return new Vector2(rect.width, rect.height);
            }
        }

        /// <summary>
        /// Reports false while the component is inactive or disabled, even if the director still
        /// holds a partly played timeline.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                return isActiveAndEnabled && PlayableDirectorUtil.IsPlaying(m_TokenDirector);
            }
        }

        [SerializeField] private DataContextBhv m_DataContextBhv;

        [SerializeField] private Color m_userColorMarker;
        [SerializeField] private Color m_enemyColorMarker;

        [Header("Token Icon - Icons")]
        [SerializeField]
        [Tooltip("Max number of displayed tokens in a stack.")]
        private int m_stackLimit;

        [SerializeField]
        [Tooltip("Container for displayed token icons.")]
        private RectTransform m_IconTransform;

        [Header("Token Icon - Quantity Pips")]
        [SerializeField] private List<GameObject> m_stackPipGameObjects = new List<GameObject>();

        /// <summary>
        /// CheckIfDirectorIsInterrupted reads these after a fade-in. Any alpha below 1 means the
        /// fade-in never reached its end.
        /// </summary>
        [SerializeField] private List<CanvasGroup> m_idleIconCanvasGroups;

        [Header("Token Icon - Fade Anims")]
        [SerializeField]
        private PlayableDirector m_TokenDirector;

        [SerializeField]
        private PlayableAsset m_SkillFadeInAnim;

        [SerializeField]
        private PlayableAsset m_fadeOutAnim;

        [SerializeField]
        private PlayableAsset m_loopingHighlightAnim;
        

        /// <summary>
        /// m_FadeState is a pending request that ProcessFadeState consumes. m_LastFadeState records
        /// which fade was last started, so an interrupted fade can be completed later.
        /// </summary>
        private enum OnEnableFadeState
        {
            FadeIn,
            FadeOut,
            None
        };

        private TokenTooltipBhv m_TooltipBhv;
        /// <summary>
        /// Passed to the parent panel's RecycleToken so it can tell linked copies from normal
        /// icons.
        /// </summary>
        private bool m_isLinked;
        private ActorInfoUiBhv m_parentInfoBhv;
        private CanvasGroup m_canvasGroup;
        /// <summary>
        /// Current highlight state. Highlight does nothing when asked for the state it already has,
        /// which also stops repeated propagation to the linked icon.
        /// </summary>
        private bool m_isActive;

        /// <summary>
        /// Actors that get a rim while the pointer is over this icon. Each Refresh rebuilds this
        /// list, and destroyed entries that compare equal to null are pruned on pointer enter and
        /// in ClearSourceActorRims.
        /// </summary>
        private List<CombatActorBhv> m_sourceCombatActorBhvs = new List<CombatActorBhv>();
        /// <summary>
        /// Icon spawned on the source actor's panel. Fades and highlights are forwarded to it, and
        /// OnRecycle drops the reference.
        /// </summary>
        private TokenIconBhv m_linkedTokenIconBhv;

        private OnEnableFadeState m_FadeState = OnEnableFadeState.None;
        private OnEnableFadeState m_LastFadeState = OnEnableFadeState.None;

        /// <summary>
        /// The Populate methods fetch the tooltip again if it is still null, so they also work when
        /// called before Awake has run.
        /// </summary>
        private void Awake()
        {
            m_TooltipBhv = GetComponent<TokenTooltipBhv>();
            m_canvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Groups instances by definition id while keeping the order in which each id first
        /// appears. Each pair's key is replaced by the latest instance with that id, and its count
        /// goes up by one. For example, [A1, B1, A2] becomes [(A2, 2), (B1, 1)]. An empty input
        /// gives an empty list. Each instance triggers a linear FindIndex, so the cost grows with
        /// the square of the input size.
        /// </summary>
        public static List<KeyValuePair<TokenInstance, int>> ConvertInstancesToStacks( IReadOnlyList<TokenInstance> tokenInsts)
        {
            List<KeyValuePair<TokenInstance, int>> tokenCountPairs = new List<KeyValuePair<TokenInstance, int>>();
            for (int al = 0; al < tokenInsts.Count; al++)
            {
                TokenInstance tokenInst = tokenInsts[al];

                string tokenId = tokenInst.Definition.m_Id;
                int pairIndex = tokenCountPairs.FindIndex(pair => (pair.Key.Definition.m_Id == tokenId));

                if (pairIndex != -1)
                {
                    tokenCountPairs[pairIndex] = new KeyValuePair<TokenInstance, int>(tokenInst, tokenCountPairs[pairIndex].Value + 1);
                }
                else
                {
                    tokenCountPairs.Add(new KeyValuePair<TokenInstance, int>(tokenInst, 1));
                }
            }

            return tokenCountPairs;
        }

        /// <summary>
        /// Sets up a linked copy. It has no instances, so all pips are hidden and the tooltip is
        /// filled from the token id alone. The fade state is reset first so that callbacks from the
        /// icon's previous use cannot fire.
        /// </summary>
        public void PopulateLinked(ActorInfoUiBhv infoPanel, String tokenId)
        {
            ResetFadeStateAndDirector();

            m_isLinked = true;
            if (m_TooltipBhv == null)
            {
                m_TooltipBhv = GetComponent<TokenTooltipBhv>();
            }

            m_parentInfoBhv = infoPanel;

            for (int j = 0; j < m_stackPipGameObjects.Count; j++)
            {
                m_stackPipGameObjects[j].SetActive(false);
            }

            // The tooltip is filled through AddPostStartCallback instead of being called directly,
            // so its Populate runs from the tooltip's own callback.
            m_TooltipBhv.AddPostStartCallback(() =>
            {
                m_TooltipBhv.PopulateLinked( tokenId );
            });

            // Lets a fade-in that was cut short finish before FadeInToken starts a new one.
            CheckIfDirectorIsInterrupted();

            FadeInToken();
        }

        public void Populate(ActorInfoUiBhv infoPanel, IReadOnlyList<TokenInstance> tokenInsts)
        {
            ResetFadeStateAndDirector();

            if (m_TooltipBhv == null)
            {
                m_TooltipBhv = GetComponent<TokenTooltipBhv>();
            }

            m_isLinked = false;
            m_parentInfoBhv = infoPanel;

            Refresh(tokenInsts);
            
            FadeInToken();
        }

        /// <summary>
        /// Previous rims are cleared and the actor list emptied first, so actors from an older
        /// token set no longer get a rim on hover. A null list counts as zero tokens and leaves the
        /// tooltip unchanged.
        /// </summary>
        public void Refresh(IReadOnlyList<TokenInstance> tokenInstances){
            int totalTokenCount = 0;

            ClearSourceActorRims();
            m_sourceCombatActorBhvs.Clear();

            if ( tokenInstances != null )
            {
                totalTokenCount = tokenInstances.Count;

                // Add rim to the source actor if this token is marked with highlight_source_actor.
                ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId);
                // This database lookup runs whenever the list is non-null, even if it is empty.
                // Actors are collected only when at least one instance exists and the resource
                // asks for the source to be highlighted. AddIfDoesntContain keeps one entry per
                // actor when several instances share a source.
                if ( tokenInstances.Count > 0 && resourceToken.m_HighlightSourceActor )
                {
                    foreach (TokenInstance tokenInstance in tokenInstances)
                    {
                        QueryGetCombatActorBhv combatActorQuery = QueryGetCombatActorBhv.Trigger(tokenInstance.SourceActorGuid);

                        if (combatActorQuery.CombatActorBhv != null)
                        {
                            m_sourceCombatActorBhvs.AddIfDoesntContain(combatActorQuery.CombatActorBhv);
                        }
                    }
                }
            }

            // Set stack pip active state
            int numQuantityPips = Mathf.Min(totalTokenCount, m_stackLimit) - 1;
            // numQuantityPips is min(count, limit) - 1. With a count of 3 and a limit of 5, pips 0
            // and 1 are shown. With a count of 7 and a limit of 5, pips 0 to 3 are shown. A count
            // of 1 gives 0, and a count of 0 gives -1, so no pips are shown in either case.
            for (int j = 0; j < m_stackPipGameObjects.Count; j++)
            {
                m_stackPipGameObjects[j].SetActive(j < numQuantityPips && numQuantityPips > 0);
            }

            if ( tokenInstances != null )
            {
                m_TooltipBhv.AddPostStartCallback(() =>
                {
                    m_TooltipBhv.Populate( tokenInstances );
                });
            }

            CheckIfDirectorIsInterrupted();
        }

        /// <summary>
        /// For a single instance, this may also spawn a linked copy on the source actor's panel.
        /// That happens only while no link exists and the token resource sets
        /// m_SpawnMatchingTokenOnSource.
        /// </summary>
        public void Populate(ActorInfoUiBhv infoPanel, TokenInstance tokenInst)
        {
            ResetFadeStateAndDirector();

            if (m_TooltipBhv == null)
            {
                m_TooltipBhv = GetComponent<TokenTooltipBhv>();
            }

            m_isLinked = false;
            m_parentInfoBhv = infoPanel;

            // If there's no linked icon yet, and we should be spawning one...
            if (m_linkedTokenIconBhv == null && tokenInst != null && Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId).m_SpawnMatchingTokenOnSource)
            {
                // If the source actor has no info panel, no link is made, and a later Populate
                // call tries again because m_linkedTokenIconBhv is still null.
                ActorInfoUiBhv infoUi = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetActorInfo( tokenInst.SourceActorGuid );

                if ( infoUi != null )
                {
                    // The linked copy is given this icon's TokenId and current sprite, so
                    // IconResource must already be set.
                    m_linkedTokenIconBhv = infoUi.SpawnLinkedToken( TokenId, IconSprite );
                }
            }

            Refresh(tokenInst);

            FadeInToken();
        }

        /// <summary>
        /// Unlike the list overload, this skips a source actor that has already sent its remove
        /// event. Pips are always hidden, because one instance needs no extra-count markers.
        /// </summary>
        public void Refresh(TokenInstance tokenInstance)
        {
            ClearSourceActorRims();
            m_sourceCombatActorBhvs.Clear();

            // Add rim to the source actor if this token is marked with highlight_source_actor.
            if (tokenInstance != null)
            {
                ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId);
                if (resourceToken.m_HighlightSourceActor)
                {
                    QueryGetCombatActorBhv combatActorQuery = QueryGetCombatActorBhv.Trigger(tokenInstance.SourceActorGuid);
                    if (combatActorQuery.CombatActorBhv != null && !combatActorQuery.CombatActorBhv.GetHasSentActorRemoveEvent())
                    {
                        m_sourceCombatActorBhvs.AddIfDoesntContain(combatActorQuery.CombatActorBhv);
                    }
                }
            }

            for (int j = 0; j < m_stackPipGameObjects.Count; j++)
            {
                m_stackPipGameObjects[j].SetActive(false);
            }

            if (tokenInstance != null)
            {
                m_TooltipBhv.AddPostStartCallback(() =>
                {
                    m_TooltipBhv.Populate(tokenInstance.Definition.Id);
                });
            }

            CheckIfDirectorIsInterrupted();
        }

        /// <summary>
        /// Runs only while the director is idle. After a fade-in, any idle canvas group that is not
        /// fully opaque shows the fade did not finish. At time 0 it never started, so it is played.
        /// Otherwise it is jumped to its end. The loop breaks after the first such group, so the
        /// fix-up happens once. OnEnable calls this so a fade cut short while the object was
        /// inactive is settled when it becomes active again.
        /// </summary>
        private void CheckIfDirectorIsInterrupted()
        {
            if ( !PlayableDirectorUtil.IsPlaying( m_TokenDirector ))
            {
                if ( m_LastFadeState == OnEnableFadeState.FadeIn )
                {
                    foreach ( CanvasGroup canvasGroup in m_idleIconCanvasGroups )
                    {
                        if ( canvasGroup.alpha < 1f )
                        {
                            if ( m_TokenDirector.time == 0.0 ) 
                            {
                                m_TokenDirector.Play(m_SkillFadeInAnim);
                            }
                            else
                            {
                                PlayableDirectorUtil.ForceDirectorToEndOfTimeline( m_TokenDirector, m_SkillFadeInAnim );
                            }
                            
                            break;
                        }
                    }
                }
                else if ( m_LastFadeState == OnEnableFadeState.FadeOut && m_TokenDirector.time < m_TokenDirector.playableAsset.duration )
                {
                    OnFadeOutFinished(m_TokenDirector);
                }
            }      
        }

        /// <summary>
        /// Restores the icon to a clean state before it is reused. It removes rims and model
        /// highlights, unhighlights the linked icon, drops the link so the next use cannot drive
        /// another token's copy, and removes any pending fade callbacks.
        /// </summary>
        public void OnRecycle()
        {
            ClearSourceActorRims();

            if ( m_linkedTokenIconBhv != null )
            {
                m_linkedTokenIconBhv.Highlight(false);
            }

            m_sourceCombatActorBhvs.Clear();
            m_linkedTokenIconBhv = null;

            ResetFadeStateAndDirector();
        }

        /// <summary>
        /// Both stopped handlers are removed. Otherwise a stale OnFadeOutFinished could recycle an
        /// icon that has just been repopulated. Removing a handler that was never added has no
        /// effect.
        /// </summary>
        private void ResetFadeStateAndDirector()
        {
            m_FadeState = OnEnableFadeState.None;
            m_LastFadeState = OnEnableFadeState.None;
            m_TokenDirector.stopped -= OnFadeInFinished;
            m_TokenDirector.stopped -= OnFadeOutFinished;
            m_TokenDirector.extrapolationMode = DirectorWrapMode.None;
        }

        /// <summary>
        /// Does nothing while the director is playing, so a requested fade stays in m_FadeState
        /// until this runs again. The FadeIn case plays whatever asset is already assigned, so
        /// FadeInToken must set m_SkillFadeInAnim first.
        /// </summary>
        private void ProcessFadeState()
        {
            if ( m_TokenDirector.state == PlayState.Playing)
            {
                return;
            }

            switch (m_FadeState)
            {
                // If we are fading in the token
                case OnEnableFadeState.FadeIn:

                    // Do layout rebuild so that positions are recalculated.
                    RectTransform fadeInParent = transform.parent.GetComponent<RectTransform>();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(fadeInParent);

                    m_FadeState = OnEnableFadeState.None;
                    m_LastFadeState = OnEnableFadeState.FadeIn;

                    // Rewinds to the first frame before the graph is played, so the fade starts
                    // from its beginning and not from a leftover time.
                    ResetDirector();

                    // OnFadeOutFinished is removed so that the fade-in's stop does not recycle the
                    // icon.
                    m_TokenDirector.stopped -= OnFadeOutFinished;
                    m_TokenDirector.stopped += OnFadeInFinished;
                    m_TokenDirector.extrapolationMode = DirectorWrapMode.None;
                    m_TokenDirector.Play();

                    break;
                // If we are fading out the token
                case OnEnableFadeState.FadeOut:

                    // Do layout rebuild so that positions are recalculated.
                    RectTransform fadeOutParent = transform.parent.GetComponent<RectTransform>();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(fadeOutParent);

                    m_FadeState = OnEnableFadeState.None;
                    m_LastFadeState = OnEnableFadeState.FadeOut;

                    // The asset is assigned before ResetDirector, so the rebuilt graph and the
                    // first evaluated frame come from the fade-out.
                    m_TokenDirector.playableAsset = m_fadeOutAnim;
                    ResetDirector();
                    m_TokenDirector.extrapolationMode = DirectorWrapMode.None;
                    // When this fade's stop fires, OnFadeOutFinished recycles the icon.
                    m_TokenDirector.stopped += OnFadeOutFinished;
                    m_TokenDirector.Play();

                    break;
                case OnEnableFadeState.None:
                    // With no fade pending, an interrupted earlier fade is settled instead.
                    CheckIfDirectorIsInterrupted();
                    break;
                default:
                    break;
            }
        }

        private void OnEnable()
        { 
            CheckIfDirectorIsInterrupted();
        }

        /// <summary>
        /// The graph is rebuilt only when it is valid, so a changed playableAsset takes effect.
        /// Then time is set to 0, the director is stopped, and Evaluate shows that first frame at
        /// once.
        /// </summary>
        private void ResetDirector()
        {
            if (m_TokenDirector.playableGraph.IsValid())
            {
                m_TokenDirector.RebuildGraph();
            }

            m_TokenDirector.time = 0;
            m_TokenDirector.Stop();
            m_TokenDirector.Evaluate();
        }

        /// <summary>
        /// The highlight is turned off first. Highlight(false) sets extrapolation to None and
        /// forces the fade-in timeline to its end, which ends the looping highlight that could
        /// otherwise keep ProcessFadeState returning early. The fade-out is then forwarded to the
        /// linked icon.
        /// </summary>
        public void FadeOutToken()
        {
            Highlight(false);
            m_FadeState = OnEnableFadeState.FadeOut;
            ProcessFadeState();

            if ( m_linkedTokenIconBhv != null )
            {
                m_linkedTokenIconBhv.FadeOutToken();
            }
        }

        /// <summary>
        /// Clears any leftover fade state and callbacks, then activates the object so the director
        /// can run. The fade-in asset is set before ProcessFadeState, because the FadeIn case plays
        /// the assigned asset.
        /// </summary>
        public void FadeInToken()
        {
            ResetFadeStateAndDirector();

            gameObject.SetActive(true);
            m_FadeState = OnEnableFadeState.FadeIn;
            m_TokenDirector.playableAsset = m_SkillFadeInAnim;
            ProcessFadeState();

            if ( m_linkedTokenIconBhv != null )
            {
                m_linkedTokenIconBhv.FadeInToken();
            }
        }

        /// <summary>
        /// Rebuilds the parent layout once the fade-in has finished. The handler then removes
        /// itself so that later stops, such as after a highlight, do not run it again.
        /// </summary>
        private void OnFadeInFinished( PlayableDirector director)
        {
            var rectTransform = transform.parent.GetComponent<RectTransform>();

            if ( rectTransform != null )
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );
            }

            m_TokenDirector.stopped -= OnFadeInFinished;
        }

        private void OnFadeOutFinished( PlayableDirector director)
        {
            RecycleToken();
        }

        /// <summary>
        /// The handler is removed first so that it cannot run a second time for the same fade. The
        /// parent panel takes the icon back, and m_isLinked tells it which kind of icon this is.
        /// The icon is then deactivated.
        /// </summary>
        public void RecycleToken()
        {
            m_TokenDirector.stopped -= OnFadeOutFinished;
            if (m_TokenDirector.playableGraph.IsValid())
            {
                m_TokenDirector.RebuildGraph();
            }
            m_parentInfoBhv.RecycleToken(this, m_isLinked);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Counts the icon itself if it is active in the hierarchy, plus each active pip. With 3
        /// tokens and a limit of 5 this gives 1 + 2 = 3. With 7 tokens and a limit of 5 it gives 1
        /// + 4 = 5, so the result never exceeds the limit.
        /// </summary>
        public int GetCount()
        {
            int count = 0;

            if ( gameObject.activeInHierarchy )
            {
                count++;
            }

            foreach (GameObject stackPipGameObject in m_stackPipGameObjects)
            {
                if ( stackPipGameObject.activeInHierarchy )
                {
                    count++;
                }   
            }

            return count;
        }

        /// <summary>
        /// On: the highlight timeline loops from its start. Off: the fade-in timeline is forced to
        /// its end, which is the icon's resting look. The change is forwarded to the linked icon
        /// only when the state actually changes.
        /// </summary>
        public void Highlight(bool active)
        {
            if ( active != m_isActive )
            {
                m_isActive = active;

                if (m_isActive)
                {
                    // Play the looping highlight anim
                    m_TokenDirector.extrapolationMode = DirectorWrapMode.Loop;
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_TokenDirector, m_loopingHighlightAnim);
                    m_TokenDirector.Play(m_loopingHighlightAnim);
                }
                else
                {
                    // Reset back to at rest anim.
                    m_TokenDirector.extrapolationMode = DirectorWrapMode.None;
                    PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_TokenDirector, m_SkillFadeInAnim);
                }

                if ( m_linkedTokenIconBhv != null )
                {
                    m_linkedTokenIconBhv.Highlight(active);
                }
            }
        }

        /// <summary>
        /// No sound plays when the resource plays its audio with pop text or when the definition is
        /// hidden. The positive and negative flags are passed along with the sound, and it plays at
        /// the owning actor's transform.
        /// </summary>
        public void OnGainedAudioSignal()
        {
            ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId);
            if ( resourceToken == null )
            {
                RedExternal.RedDebug.LogWarning( TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get ResourceToken for \"" + TokenId + "\".", gameObject );
            }
            else
            {
                if ( !resourceToken.IsAudioOnPopText )
                {
                    TokenDefinition tokenDef = SingletonMonoBehaviour<Library<String,TokenDefinition>>.Instance.GetLibraryElement( TokenId );
                    if ( !tokenDef.IsHidden )
                    {
                        QueryActorTransform actorQuery = QueryActorTransform.Trigger( m_parentInfoBhv.ActorGuid );
                        EventAttemptStackableSfx.TriggerPositiveNegative( resourceToken.m_AddedAudioEventRef, actorQuery.Transform,
                            tokenDef.IsPositive, tokenDef.IsNegative );
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as the gained sound, and the definition must also carry TAG_SFX_CONSUME.
        /// </summary>
        public void OnConsumedAudioSignal()
        {
            ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId);
            if ( resourceToken == null )
            {
                RedExternal.RedDebug.LogWarning( TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get ResourceToken for \"" + TokenId + "\".", gameObject );
            }
            else
            {
                if (!resourceToken.IsAudioOnPopText)
                {
                    TokenDefinition tokenDef = SingletonMonoBehaviour<Library<String, TokenDefinition>>.Instance.GetLibraryElement(TokenId);
                    if (tokenDef.Tags.Contains(TAG_SFX_CONSUME) && !tokenDef.IsHidden)
                    {
                        QueryActorTransform actorQuery = QueryActorTransform.Trigger(m_parentInfoBhv.ActorGuid);
                        EventAttemptStackableSfx.TriggerPositiveNegative(resourceToken.m_ConsumedAudioEventRef, actorQuery.Transform,
                            tokenDef.IsPositive, tokenDef.IsNegative);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the gained and consumed sounds, this ignores IsAudioOnPopText. It plays only when
        /// the resource has a lost event, and it uses the general trigger without positive or
        /// negative flags.
        /// </summary>
        public void OnLostAudioSignal()
        {
            ResourceToken resourceToken = Singleton<ResourceDatabaseTokens>.Instance.GetResource(TokenId);
            if ( resourceToken == null )
            {
                RedExternal.RedDebug.LogWarning( TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't get ResourceToken for \"" + TokenId + "\".", gameObject );
            }
            else
            {
                EventReference lostAudioEvnetRef = resourceToken.m_LostAudioEventRef;
                if (!lostAudioEvnetRef.IsNull)
                {
                    TokenDefinition tokenDef = SingletonMonoBehaviour<Library<String, TokenDefinition>>.Instance.GetLibraryElement(TokenId);
                    if (!tokenDef.IsHidden)
                    {
                        QueryActorTransform actorQuery = QueryActorTransform.Trigger(m_parentInfoBhv.ActorGuid);
                        EventAttemptStackableSfx.TriggerGeneral(lostAudioEvnetRef, actorQuery.Transform);
                    }
                }
            }
        }
        
        /// <summary>
        /// Destroyed actors are collected first and removed after the loop, because removing items
        /// from m_sourceCombatActorBhvs inside its foreach would throw. Every live actor gets a rim
        /// and a model highlight on its info panel.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            List<CombatActorBhv> combatActorsToRemove = null;

            foreach (CombatActorBhv sourceCombatActorBhv in m_sourceCombatActorBhvs)
            {
                if ( sourceCombatActorBhv == null )
                {
                    if (combatActorsToRemove == null)
                    {
                        combatActorsToRemove = new List<CombatActorBhv>();
                    }
                    
                    combatActorsToRemove.Add( sourceCombatActorBhv );
                }
                else
                {
                    AddSourceActorRim(sourceCombatActorBhv);

                    // Add a lil highlight to the source actors model
                    ActorInfoUiBhv actorInfoBhv = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetActorInfo( sourceCombatActorBhv.GetActorGuid() );
                    if ( actorInfoBhv != null )
                    {
                        actorInfoBhv.ShowModelHighlight( true );
                    }
                }
            }

            if ( combatActorsToRemove != null )
            {
                foreach (CombatActorBhv combatActorToRemove in combatActorsToRemove)
                {
                    m_sourceCombatActorBhvs.Remove( combatActorToRemove );
                }
            }

            // Highlight linked token if it exists.
            if ( m_linkedTokenIconBhv != null )
            {
                m_linkedTokenIconBhv.Highlight(true);
            }
        }

        /// <summary>
        /// This icon's GameObject is passed to AddRim, and ClearSourceActorRim passes the same
        /// GameObject to ClearRim.
        /// </summary>
        private void AddSourceActorRim(CombatActorBhv combatActor)
        {
            ActorUtils.AddRim(combatActor,
                SingletonMonoBehaviour<CommonUiBhv>.Instance.NegativeColour,
                SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour,
                gameObject);
        }

        /// <summary>
        /// Rims are cleared, but the actor list is kept, so the next pointer enter adds them again.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            ClearSourceActorRims();

            if ( m_linkedTokenIconBhv != null )
            {
                m_linkedTokenIconBhv.Highlight(false);
            }
        }

        private void ClearSourceActorRim(CombatActorBhv combatActor)
        {
            ActorUtils.ClearRim(combatActor, gameObject);
        }

        /// <summary>
        /// Removes each live actor's rim and model highlight. Destroyed entries are pruned after
        /// the loop, the same way OnPointerEnter does it.
        /// </summary>
        private void ClearSourceActorRims()
        {
            List<CombatActorBhv> combatActorsToRemove = null;
            

            foreach ( CombatActorBhv sourceCombatActorBhv in m_sourceCombatActorBhvs )
            {
                if ( sourceCombatActorBhv != null )
                {
                    ClearSourceActorRim( sourceCombatActorBhv );

                    ActorInfoUiBhv actorInfoBhv = SingletonMonoBehaviour<CombatUiBhv>.Instance.GetActorInfo( sourceCombatActorBhv.GetActorGuid() );
                    if (actorInfoBhv != null)
                    {
                        actorInfoBhv.ShowModelHighlight( false );
                    }
                }
                else
                {
                    if (combatActorsToRemove == null)
                    {
                        combatActorsToRemove = new List<CombatActorBhv>();
                    }
                    combatActorsToRemove.Add(sourceCombatActorBhv);
                }
            }

            if (combatActorsToRemove != null)
            {
                foreach (var combatActorToRemove in combatActorsToRemove)
                {
                    m_sourceCombatActorBhvs.Remove(combatActorToRemove);
                }
            }
        }

        /// <summary>
        /// Drops every entry with the given guid without clearing its rim.
        /// </summary>
        public void RemoveSourceCombatActorBhv(uint actorGuid)
        {
            m_sourceCombatActorBhvs.RemoveAll((combatActorBhv) => {
                return combatActorBhv.GetActorGuid() == actorGuid;
            });
        }
    }
}
