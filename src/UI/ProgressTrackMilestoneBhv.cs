/*
 * Drives one milestone button on an altar progress track. It shows the unlock's tooltip, lets the
 * player buy the milestone by holding a press, and plays the completion burst. Populate stores the
 * owning track, the unlock and the spent/goal amounts, and RefreshTooltip derives the remaining
 * cost that gates every hold. A pointer press or a Submit action starts a hold timeline (assigned
 * or pooled) plus a sound, and Update counts how long it is held. Once the hold outlasts the
 * timeline, the purchase request goes to the owning track, which can later call
 * PlayCompletionDirector to play a small or large burst and show the completed state.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Utilities;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using Assets.Code.UI.Tooltips;
using Assets.Code.Unlock;
using Assets.Code.Animation;
using Assets.Code.Game;
using Assets.Code.Loot;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Item;
using Assets.Code.Actor;
using Assets.Code.Buff;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Events;
using Assets.Code.UI.Events;
using Assets.Code.Inputs;
using Assets.Code.Audio;
using Assets.Code.Profile;

namespace Assets.Code.UI
{
    public class ProgressTrackMilestoneBhv : UiBaseBhv, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, ICancelHandler
    {
        [SerializeField] private RewardLinkedTooltipBhv m_tooltipBhv = null;

        [SerializeField] private GameObject m_completionObj = null;

        /// <summary>
        /// Either assigned here or taken from a pooled hold effect spawned at
        /// m_holdEffectSpawnPosition. Its duration is how long a press must be held to buy.
        /// </summary>
        [SerializeField] private PlayableDirector m_holdDirector = null;
        [SerializeField] private Transform m_holdEffectSpawnPosition = null;
        [SerializeField] private Transform m_completedEffectSpawnPosition = null;
        /// <summary>
        /// Same pattern as the hold director. When unassigned, a pooled completion effect supplies
        /// one, and that reference is cleared again after the burst finishes.
        /// </summary>
        [SerializeField] private PlayableDirector m_completionDirector = null;
        [SerializeField] private PlayableAsset m_smallBurstAsset = null;
        [SerializeField] private PlayableAsset m_largeBurstAsset = null;
        [SerializeField] GameObject m_hoveredObj;

        [SerializeField] GameObject m_buttonPrompt;

        // audio
        [Header("Audio")]
        [SerializeField] private EventReference m_holdToPurchaseEventRef = default;

        /// <summary>
        /// Owning track, set by Populate. It provides the effect pools and receives purchase
        /// attempts, so Populate must run before any press or completion burst.
        /// </summary>
        AltarProgressTrackBaseBhv m_progressTrackBaseBhv;
        GameObject m_holdVfxInstance;
        GameObject m_completedVfxInstance;

        /// <summary>
        /// When false, presses never start a hold and the reward tooltip component is disabled.
        /// </summary>
        private bool m_canInteract = true;

        /// <summary>
        /// Remaining cost (goal minus spent), recomputed by RefreshTooltip. It is zero once the
        /// milestone is complete, which turns off hold handling in Update, SetPointerDown and
        /// SetPointerUp.
        /// </summary>
        private float m_spendAmount = 0f;
        private bool m_holding = false;

        /// <summary>
        /// Seconds the current press has lasted. It is reset to zero whenever no hold is active or
        /// a purchase fires.
        /// </summary>
        private float m_accHoldTime;
        private bool m_isLastMilestone = false;

        UnlockDefinition m_unlock;
        /// <summary>
        /// Amount already spent toward this milestone, as passed to Populate. Compare
        /// m_spendAmount, which is what is still owed.
        /// </summary>
        float m_spentAmount;
        float m_goalAmount;

        protected override void Start()
        {
            base.Start();
            AddListeners();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            InputSystemBhv.AddListener("Submit", HandleSubmit);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged, false, -100);
        }

        private void RemoveListeners()
        {
            InputSystemBhv.RemoveListener("Submit", HandleSubmit);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged);
        }

        protected override void Update()
        {
            base.Update();

            // Completed milestones, with no cost left, skip hold tracking entirely.
            if (m_spendAmount > 0f)
            {
                if (m_holding == true)
                {
                    m_accHoldTime += Time.deltaTime;
                    // Example: with a 1.5 s hold timeline, a press kept for more than 1.5 s of
                    // frame time fires one purchase attempt. Holding is cleared right after, so
                    // the same press cannot buy twice.
                    if (m_accHoldTime > m_holdDirector.duration)
                    {
                        AttemptToPurchaseMilestone();
                        m_holding = false;
                        m_accHoldTime = 0;
                        StopHoldVfx();
                        StopPurchaseHoldSfx();
                    }
                }
                else
                {
                    m_accHoldTime = 0;
                }
            }
        }

        public void AttemptToPurchaseMilestone()
        {
            // Flags the track as hold-purchasing, then asks it to spend the full remaining cost.
            // Whether the spend succeeds is decided by the track.
            m_progressTrackBaseBhv.SetHoldPurchasing();
            m_progressTrackBaseBhv.OnTrackSpendAttempt(m_spendAmount);
        }

        private void HandleInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // Centring on selection is enabled only when the component has a scroll rect and a
            // controller is the active device. With any other device it is switched off.
            if (TryGetComponent(out ScrollToCenterBhv scrollToCenterBhv))
            {
                if (scrollToCenterBhv.HasScrollRect && obj.m_inputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    scrollToCenterBhv.enabled = true;
                }
                else
                {
                    scrollToCenterBhv.enabled = false;
                }
            }
        }

        /// <summary>
        /// Must be called before the element is used. It records the data and rebuilds the tooltip,
        /// which also sets the remaining cost.
        /// </summary>
        public void Populate(AltarProgressTrackBaseBhv progressTrack, UnlockDefinition unlock, float spentAmount, float goalAmount, bool isLastMilestone, bool canInteract)
        {
            m_progressTrackBaseBhv = progressTrack;
            m_isLastMilestone = isLastMilestone;
            m_unlock = unlock;
            m_spentAmount = spentAmount;
            m_goalAmount = goalAmount;
            m_canInteract = canInteract;
            // Starts unhighlighted; OnSelect turns the highlight back on for controller users.
            m_hoveredObj.SetActive(false);

            RefreshTooltip();

            // A milestone counts as complete when spent reaches or exceeds the goal, e.g. 50 of
            // 50. The button prompt is hidden in both branches.
            if (spentAmount >= goalAmount)
            {
                m_completionObj.SetActive(true);  
                m_buttonPrompt.SetActive(false);
            }
            else
            {
                m_completionObj.SetActive(false);
                m_buttonPrompt.SetActive(false);
            }
        }

        /// <summary>
        /// Builds a rich-text header (localized title, description, remaining cost) and queues a
        /// tooltip fill for each unlockable that has something to show. If none qualifies, it falls
        /// back to the header alone.
        /// </summary>
        public void RefreshTooltip()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // name
            string nameStringFormat = "<line-height=40%><size=135%><font=\"NDDunkelD-Bold SDF\"><color=#{item_nameline}>";
            string unlockName = Localization.Instance.GetString(string.Format("upgrade_track_{0}_title", m_unlock.m_Id));
            stringBuilder.Append(nameStringFormat + unlockName + "</font></color></size>");
            stringBuilder.AppendLine();
            stringBuilder.Append("<line-height=100%>");

            string description = UnlockDescription.GetDescriptionString(m_unlock);
            if (string.IsNullOrEmpty(description) == false)
            {
                stringBuilder.AppendLine();
                stringBuilder.Append("<color=#{item_effectline}>" + description + "</color>");
            }

            // Example: a goal of 50 and 20 spent give a remaining cost of 30, shown through the
            // localized candles-required format. When spent is at or above the goal, the cost
            // stays 0 and no cost line is added.
            m_spendAmount = 0;
            if (m_spentAmount < m_goalAmount)
            {
                m_spendAmount = m_goalAmount - m_spentAmount;
                stringBuilder.AppendLine();
                stringBuilder.Append("<color=#{item_discardline}>" +
                    string.Format(Localization.Instance.GetString("candles_required_tooltip"), m_spendAmount) + "</color>");
            }

            bool atLeastOneTooltipHasBeenmade = false;
            // Placeholders such as {item_nameline} in the colour tags are resolved here, after the
            // whole string is assembled.
            string tooltipText = Localization.Instance.GetSubstitutedText(stringBuilder.ToString());

            List<IUnlockable> allUnlockables = LibraryUnlock.LibraryUnlockInstance.GetUnlockables(m_unlock.m_Id);

            // Interactivity decides whether the tooltip component runs at all.
            m_tooltipBhv.enabled = m_canInteract;

            foreach (IUnlockable unlockable in allUnlockables)
            {
                ActorDataSkill skill = unlockable as ActorDataSkill;
                ItemDefinition itemDef = unlockable as ItemDefinition;
                ActorDataPath path = unlockable as ActorDataPath;
                BuffDefinition buffDef = unlockable as BuffDefinition;

                // Types are tested in the order skill, item, path, buff. An item only counts when
                // its reward tooltip is flagged visible or it is already unlocked; other
                // unlockables add nothing.
                if (skill != null)
                {
                    atLeastOneTooltipHasBeenmade = true;
                    // Population is deferred through a post-start callback, with the finished
                    // header text captured for each call.
                    m_tooltipBhv.AddPostStartCallback(() => m_tooltipBhv.Populate(tooltipText, skill, null));
                }
                else if (itemDef != null && (itemDef.m_rewardLinkedTooltipVisible || unlockable.GetIsUnlocked()))
                {
                    atLeastOneTooltipHasBeenmade = true;
                    m_tooltipBhv.AddPostStartCallback(() => m_tooltipBhv.Populate(tooltipText, null, ItemDescription.GetDescription(itemDef, -1, 0, false, false, false, true, true, null)));
                }
                else if (path != null)
                {
                    atLeastOneTooltipHasBeenmade = true;
                    m_tooltipBhv.AddPostStartCallback(() => m_tooltipBhv.Populate(tooltipText, null, ActorPathDescription.GetDescriptionString(path, null, true)));
                }
                else if (buffDef != null && buffDef.ActorDataEffects != null)
                {
                    // A buff contributes through the loot its effects grant. For every effect, its
                    // loot ids are rolled, and the first ITEM reward found supplies an item
                    // description.
                    foreach (EffectGroup<ActorDataEffectType> group in buffDef.ActorDataEffects.EffectGroups)
                    {
                        foreach (SourceDefinition<EffectDefinition> effect in group.SourceEffects)
                        {
                            List<Reward<LootType>> loot_rewards = LibraryLoot.CollectLoot(effect.Definition.m_LootIds, RandomIdentifier.LOOT);

                            foreach (Reward<LootType> reward in loot_rewards)
                            {
                                if (reward.m_type == LootType.ITEM)
                                {
                                    atLeastOneTooltipHasBeenmade = true;
                                    itemDef = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(reward.m_id);
                                    m_tooltipBhv.AddPostStartCallback(() => m_tooltipBhv.Populate(tooltipText, null, ItemDescription.GetDescription(itemDef, -1, 0, false, false, false, true, true, null)));
                                    break;
                                }
                            }
                        }
                    }
                }

            }

            // Without any qualifying unlockable, the tooltip still shows the header text alone.
            if (atLeastOneTooltipHasBeenmade == false)
            {
                m_tooltipBhv.AddPostStartCallback(() => m_tooltipBhv.Populate(tooltipText, null, null));
            }
        }

        public void PlayCompletionDirector(bool largeBurst)
        {
            // The hold effect is torn down before the burst starts.
            StopHoldVfx();
            StartCoroutine(PlayCompletionDirector_Routine(largeBurst));
        }

        /// <summary>
        /// Spawns a pooled completion effect when no director is assigned, then waits for the
        /// chosen burst to finish. It then returns any pooled instance and shows the completed
        /// state. With no director at all it ends early and the completed state is not shown.
        /// </summary>
        private IEnumerator PlayCompletionDirector_Routine(bool largeBurst)
        {
            GameObjectPoolBhv completionVfxPool = m_progressTrackBaseBhv.GetVfxGameObjectPool(AltarProgressTrackBaseBhv.PooledEffectType.MilestoneComplete);

            if(m_completionDirector == null)
            {
                m_completedVfxInstance = completionVfxPool.Spawn(m_completedEffectSpawnPosition);
                m_completionDirector = m_completedVfxInstance.GetComponent<PlayableDirector>();
            }

            if(m_completionDirector != null)
            {
                // largeBurst picks which timeline asset plays.
                PlayableAsset currentBurstVfx = largeBurst ? m_largeBurstAsset : m_smallBurstAsset;

                m_completionDirector.Play(currentBurstVfx);
                yield return new WaitForPlayableDirector(m_completionDirector);
            }
            else
            {
                yield break;
            }

            if (m_completionDirector  != null)
            {
                m_completionDirector.Stop();
            }
            
            // Only a pooled instance is recycled. Clearing both references makes the next burst
            // spawn a fresh one, while an assigned director is kept.
            if (m_completedVfxInstance != null)
            {
                completionVfxPool.Recycle(m_completedVfxInstance);
                m_completedVfxInstance = null;
                m_completionDirector = null;
            }

            m_completionObj.SetActive(true);
            m_buttonPrompt.SetActive(false);
        }

        private void HandleSubmit(string actionname, InputActionDelegateValues values)
        {
            // Submit is a global action, so each milestone ignores it unless it is the currently
            // selected object.
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                return;
            }

            // The start of the press begins a hold and its cancellation (release) ends it,
            // matching pointer down and up.
            if (values.m_started)
            {
                SetPointerDown();            
            }

            if(values.m_canceled)
            {
                SetPointerUp();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SetPointerDown();
        }

        private void StopHoldVfx()
        {
            // Stops and hides the hold timeline whether it was assigned or pooled.
            if (m_holdDirector != null)
            {
                m_holdDirector.Stop();
                m_holdDirector.gameObject.SetActive(false);
            }

            // A pooled instance goes back to its pool, and the director reference is cleared so
            // the next press spawns a new one. An assigned director stays for reuse.
            if (m_holdVfxInstance != null)
            {
                GameObjectPoolBhv holdVfxPool = m_progressTrackBaseBhv.GetVfxGameObjectPool(AltarProgressTrackBaseBhv.PooledEffectType.MilestoneHold);
                holdVfxPool.Recycle(m_holdVfxInstance);
                m_holdVfxInstance = null;
                m_holdDirector = null;
            }
        }

        public void SetPointerDown()
        {
            // A hold starts only when the element is interactable, something is still owed and the
            // current profile can afford it. The cost is truncated to int, so 30.0 checks for 30
            // candles.
            if (m_canInteract && m_spendAmount > 0f && ProfileBhv.Instance.GetCurrentProfile().CanAffordCandleCost((int)m_spendAmount))
            {
                m_holding = true;

                if (m_holdDirector == null)
                {
                    GameObjectPoolBhv holdVfxPool = m_progressTrackBaseBhv.GetVfxGameObjectPool(AltarProgressTrackBaseBhv.PooledEffectType.MilestoneHold);
                    m_holdVfxInstance = holdVfxPool.Spawn(m_holdEffectSpawnPosition);
                    m_holdDirector = m_holdVfxInstance.GetComponent<PlayableDirector>();
                }

                m_holdDirector.gameObject.SetActive(true);
                // With no wrap mode, the timeline stops at its end instead of looping. It is
                // rewound first so each press plays from the start.
                m_holdDirector.extrapolationMode = DirectorWrapMode.None;

                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_holdDirector, null);

                m_holdDirector.Play();
                StartPurchaseHoldSfx();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            SetPointerUp();
        }

        public void SetPointerUp()
        {
            // Releasing always ends the hold. Effects are only stopped for milestones that still
            // have a cost, since completed ones never start them.
            m_holding = false;
            if (m_spendAmount > 0f)
            {
                StopHoldVfx();
                StopPurchaseHoldSfx();
            }
        }

        public float GetHoldDuration()
        {
            // Length of the hold timeline in seconds, cast from the director's double. It reads
            // the director, so one must be assigned or spawned.
            return (float)m_holdDirector.duration;
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_tooltipBhv.Show();

            // The hover highlight only appears for controller navigation; pointer users see just
            // the tooltip.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                m_hoveredObj.SetActive(true);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            m_tooltipBhv.Hide();
            m_hoveredObj.SetActive(false);
        }

        /// <summary>
        /// Cancel hides the tooltip but leaves the highlight as it is.
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
            m_tooltipBhv.Hide();
        }

        #region Sound FX

        public void StartPurchaseHoldSfx()
        {
            // Plays only when an audio event is assigned.
            if (m_holdToPurchaseEventRef.IsNull == false)
            {
                AudioMgr.Instance.Play(m_holdToPurchaseEventRef);
            }
        }

        public void StopPurchaseHoldSfx()
        {
            // Stops the event only while it is playing, so calling this when no hold sound runs
            // does nothing.
            if (AudioEventUtils.IsEventPlaying(m_holdToPurchaseEventRef) == true)
            {
                AudioMgr.Instance.Stop(m_holdToPurchaseEventRef, true);
            }
        }

        #endregion
    }
}
