/*
 * Drives a single damage-over-time icon on an actor's info panel through one shared
 * PlayableDirector. AddDot shows the icon and plays the add timeline, and ApplyDot replays the
 * tick timeline. RemoveDot plays the tick timeline and then, through the director's stopped event,
 * chains into the remove timeline. When that finishes, the icon closes any hover panel it opened,
 * hides itself and hands itself back to the parent panel through RecycleDot. Init supplies the
 * parent panel that hover and recycling rely on. OnRecycle clears pending state and stopped
 * handlers so a pooled icon can be reused.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Data;
using Assets.Code.Dot;
using Assets.Code.Dot.Events;
using Assets.Code.Events;
using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using LoadingSequencer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace Assets.Code.UI
{
    public class DotIconBhv : UiBaseBhv, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// A pending animation request that ProcessAnimState consumes. Every handled case sets it
        /// back to None before playing.
        /// </summary>
        private enum OnEnableAnimStates
        {
            Add,
            Tick,
            Remove,
            None
        }

        #region Serialized fields
        [SerializeField]
        private DataContextBhv m_DataContextBhv;
        [SerializeField] 
        private PlayableDirector m_playableDirector;
        [SerializeField]
        private PlayableAsset m_addTimeline;
        [SerializeField]
        private PlayableAsset m_TickTimeline;
        [SerializeField]
        private PlayableAsset m_RemoveTimeline;
        #endregion

        #region Private fields
        private uint m_actorGuid = 0;
        /// <summary>
        /// Set true in Start and cleared by the first EventDotApplied received afterwards.
        /// </summary>
        private bool m_shouldPlaySfx = false;
        /// <summary>
        /// Holds the instance count last passed to AddDot or ApplyDot. RemoveDot and OnRecycle set
        /// it to zero.
        /// </summary>
        private int m_numInsts = 0;
        private OnEnableAnimStates m_animState = OnEnableAnimStates.None;
        private ActorInfoUiBhv m_parentInfoBhv;
        private string m_dotType;
        /// <summary>
        /// Tracks whether the pointer is over this icon, so the fade-out can close a hover panel
        /// this icon opened.
        /// </summary>
        private bool m_isHovering;
        #endregion
        public bool CanUpdate { get; set; } = true;
        
        /// <summary>
        /// Returns false while the object is inactive or disabled. Otherwise it returns true if a
        /// request is still pending, or else whatever the director reports about its playback.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                var result = false;
                if (isActiveAndEnabled)
                {
                    if (m_animState != OnEnableAnimStates.None)
                    {
                        result = true;
                    }
                    else
                    {
                        result = PlayableDirectorUtil.IsPlaying(m_playableDirector);
                    }
                }
                return result;
            }
        }

        #region Unity methods
        protected override void Awake()
        {
            m_actorGuid = 0;
            base.Awake();
        }

        protected override void Start()
        {
            AddListeners();
            m_shouldPlaySfx = true;
            base.Start();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }
        #endregion

        #region Event Handlers
        private void AddListeners()
        {
            EventManager.AddListener<EventDotApplied>(HandleEventDotApplied, priority: -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventDotApplied>(HandleEventDotApplied);
        }

        public void Init(ActorInfoUiBhv infoPanel, uint actorGuid, string type, Sprite icon)
        {
            // Store a reference to the infoPanel so that we can coordinate the tooltip's position and behaviour
            m_parentInfoBhv = infoPanel;

            m_actorGuid = actorGuid;
            m_dotType = type;

            // Set the icon data
            m_DataContextBhv.SetSpriteValue("icon_sprite", icon);
        }
        
        /// <summary>
        /// Only the first event after Start changes anything. Later events find the flag already
        /// false.
        /// </summary>
        private void HandleEventDotApplied(EventDotApplied evt)
        {
            if (m_shouldPlaySfx)
            {
                m_shouldPlaySfx = false;
            }
        }

        #endregion

        #region Predicates
        /// <summary>
        /// Groups instances by Definition.m_Id, keeping the order in which each id first appears.
        /// Each pair's key is the last instance seen with that id, and its value is the count. For
        /// example, [A1, B1, A2] gives [(A2, 2), (B1, 1)], and an empty list gives an empty result.
        /// </summary>
        public static List<KeyValuePair<DotInstance, int>> ConvertInstancesToStacks(List<DotInstance> dotInsts)
        {
            List<KeyValuePair<DotInstance, int>> keyValuePairsList = new List<KeyValuePair<DotInstance, int>>();
            foreach (DotInstance dotInstance in dotInsts)
            {
                string dotId = dotInstance.Definition.m_Id;
                // Each lookup is a linear scan of the stacks built so far.
                int stackIndex = keyValuePairsList.FindIndex(pair => pair.Key.Definition.m_Id == dotId);
                if (stackIndex != -1)
                {
                    keyValuePairsList[stackIndex] = new KeyValuePair<DotInstance, int>(dotInstance, keyValuePairsList[stackIndex].Value + 1);
                }
                else
                {
                    keyValuePairsList.Add(new KeyValuePair<DotInstance, int>(dotInstance, 1));
                }
            }

            return keyValuePairsList;
        }
        #endregion

        #region Stuff
        private void OnDisable()
        {
            PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_playableDirector, null, forceComplete: false);
        }

        public void OnRecycle()
        {
            m_isHovering = false;
            m_animState = OnEnableAnimStates.None;
            m_playableDirector.stopped -= OnFadeOutFinished; // Try removing the event if there was a timeline that didn't run to completion
            m_playableDirector.stopped -= OnRemoveTickFinished; // Try removing the event if there was a timeline that didn't run to completion
            // The timeline rewinds to the add timeline so the next AddDot on this pooled icon
            // starts from the beginning. The icon is then hidden until that AddDot reactivates it.
            m_numInsts = 0;
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_addTimeline);
            gameObject.SetActive(false);
        }

        // Func designed to set the parameters for the playable director
        private void ProcessAnimState()
        {
            // With None nothing happens. Because each case clears the request first, IsAnimating
            // then follows the director alone.
            switch (m_animState)
            {
                case OnEnableAnimStates.Add:
                    {
                        // Only Add activates the object, since a recycled icon is inactive. Tick
                        // and Remove assume the icon is already visible.
                        gameObject.SetActive(true);

                        m_animState = OnEnableAnimStates.None;

                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_addTimeline);
                        m_playableDirector.Play();
                        break;
                    }
                case OnEnableAnimStates.Remove:
                    {
                        m_animState = OnEnableAnimStates.None;

                         PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_TickTimeline);

                        // Removal runs in two stages: this handler waits for the tick playback to
                        // stop and then starts the remove timeline.
                        m_playableDirector.stopped += OnRemoveTickFinished;
                        
                        m_playableDirector.Play();
                        break;
                    }
                case OnEnableAnimStates.Tick:
                    {
                        m_animState = OnEnableAnimStates.None;

                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_TickTimeline);

                        m_playableDirector.Play();
                        break;
                    }
            }
        }

        public void AddDot(IReadOnlyList<DotInstance> dotInstances)
        {
            m_numInsts = dotInstances.Count;
            m_animState = OnEnableAnimStates.Add;
            ProcessAnimState();
        }

        public void ApplyDot(IReadOnlyList<DotInstance> dotInstances)
        {
            // Unlike AddDot, this method accepts a null list and treats it as zero instances.
            m_numInsts = dotInstances != null ? dotInstances.Count : 0;
            m_animState = OnEnableAnimStates.Tick;
            ProcessAnimState();
        }

        public void RemoveDot()
        {
            m_numInsts = 0;
            m_animState = OnEnableAnimStates.Remove;
            ProcessAnimState();
        }

        private void ResetDirector()
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, null);
        }

        /// <summary>
        /// The handlers are swapped before Play so that the remove timeline's stop reaches
        /// OnFadeOutFinished instead of running this method again.
        /// </summary>
        private void OnRemoveTickFinished(PlayableDirector director)
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_RemoveTimeline);

            m_playableDirector.stopped -= OnRemoveTickFinished;
            m_playableDirector.stopped += OnFadeOutFinished;
            
            m_playableDirector.Play();
        }
        
        private void OnFadeOutFinished(PlayableDirector director)
        {
            // The icon is about to be hidden, so an open hover panel it triggered is closed here
            // to keep it from outliving the icon.
            if (m_isHovering)
            {
                m_isHovering = false;
                m_parentInfoBhv.ExitHoverPanel();
            }
            
            ResetDirector();

            gameObject.SetActive(false);
            // Unsubscribing keeps a later playback on the reused icon from triggering recycling
            // again.
            m_playableDirector.stopped -= OnFadeOutFinished;
            
            // The icon is returned to the parent last, after the director has been reset and the
            // handlers cleared.
            m_parentInfoBhv.RecycleDot(m_dotType, this);
        }
        #endregion

        #region Hover tooltip
        /// <summary>
        /// Hover is forwarded to the parent panel, which positions and shows the tooltip.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            m_isHovering = true;
            m_parentInfoBhv.TriggerHoverPanel();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_isHovering = false;
            m_parentInfoBhv.ExitHoverPanel();
        }
        #endregion
        
        #region modified (dot icon)
        /// <summary>
        /// Hides the icon visually through its colour binding without deactivating it, so playback
        /// and hover keep working. RestoreIconColour sets the colour back to white.
        /// </summary>
        public void SetIconClear()
        {
            m_DataContextBhv.SetColorValue("dot_icon_colour", Color.clear);
        }

        public void RestoreIconColour()
        {
            m_DataContextBhv.SetColorValue("dot_icon_colour", Color.white);
        }
        #endregion
    }
}
