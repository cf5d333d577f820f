/*
 * Drives one altar unlock track in the UI. Init reads the track's candle spend from the current
 * profile, and UpdateProgressTracks lays the track out: on the first pass it spawns milestone
 * objects from the shared altar milestone pool and places them by cumulative candle cost, and it
 * fills the bar to the amount spent. Spending goes through OnTrackSpendAttempt, or through a held
 * press counted in Update that asks the next milestone to buy itself. A spend debits the profile
 * and reruns the layout with the spent amount, so a milestone reached by that spend plays its
 * effects, sound and narration. Milestone objects and their position ratios are kept in lists
 * indexed in unlock order, and input callbacks share hold state with Update.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.AltarOfHope;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Cost;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Utilities;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class AltarProgressTrackBaseBhv : UiBaseBhv
    {
        /// <summary>
        /// Indexes m_vfxPools through the EnumArray attribute, and GetVfxGameObjectPool casts the
        /// value straight to an array index.
        /// </summary>
        public enum PooledEffectType
        {
            MilestoneHold,
            MilestoneComplete
        }

        /// <summary>
        /// Smallest gap between consecutive milestones, as a fraction of track width; for example,
        /// 0.05 on a 400-unit track keeps markers at least 20 units apart.
        /// </summary>
        [SerializeField]
        private float m_minSize = 0.05f;
        /// <summary>
        /// Seconds a press must be held before Update buys the next milestone.
        /// </summary>
        [SerializeField]
        protected float m_holdTime = 1f;
        [SerializeField]
        [EnumArray(typeof(PooledEffectType))]
        protected GameObjectPoolBhv[] m_vfxPools = Array.Empty<GameObjectPoolBhv>();
        [SerializeField]
        protected DataContextBhv m_dataContextBhv;
        [SerializeField]
        protected ProgressTrackBhv m_singleProgressTrack;
        [SerializeField]
        private Color m_completeColour;
        [SerializeField]
        private Color m_incompleteColour;
        [SerializeField]
        protected Button m_upgradeButton;
        [Header("Audio")]
        [SerializeField]
        private EventReference m_trackSpendEventRef;
        [SerializeField]
        private EventReference m_trackMilestoneEventRef;
        [SerializeField]
        private EventReference m_trackMilestoneMaxEventRef;
        [SerializeField]
        private EventReference m_trackHoldToPurchaseEventRef;

        // Internal fields.
        protected List<GameObject> m_milestonesAdded = new();
        /// <summary>
        /// Position ratios from 0 to 1 along the track, added in unlock order on the initial layout
        /// pass and read back by index on later passes, alongside m_milestonesAdded.
        /// </summary>
        private List<float> m_milestonePositions = new();
        private Action m_onTrackSpendCmd;
        protected UnlockTrackDefinition m_unlockTrackDefinition;
        /// <summary>
        /// The milestone the bar currently stops inside, set by UpdateProgressTracks and the target
        /// of hold purchases.
        /// </summary>
        protected ProgressTrackMilestoneBhv m_nextMilestoneUpgrade;
        protected float m_accHoldTime;
        protected bool m_holding;
        /// <summary>
        /// Set by SetHoldPurchasing, and cleared after each spend attempt or when the post-hold
        /// delay in Update ends.
        /// </summary>
        protected bool m_holdPurchasing;
        protected bool m_holdPurchased;
        /// <summary>
        /// Time passed since a hold purchase while the press is released, counted for the short
        /// delay in Update.
        /// </summary>
        protected float m_timeAfterHoldPurchase;
        protected bool m_canPurchase;
        private ScrollRect m_parentScrollRect;
        protected bool m_canProgress;

        // Unity messages.
        // ----------------------------------------------------------------------------
        protected override void Update()
        {
            base.Update();
            // After a hold purchase and release, m_holdPurchased stays set for 0.25 s, and
            // OnTrackSpendAttempt rejects spends during that time.
            if (m_holdPurchased && !m_holding)
            {
                m_timeAfterHoldPurchase += Time.deltaTime;

                if (m_timeAfterHoldPurchase > 0.25f)
                {
                    m_timeAfterHoldPurchase = 0;
                    m_holdPurchased = false;
                    m_holdPurchasing = false;
                }
            }
            else if (m_timeAfterHoldPurchase > 0 && m_holdPurchased && m_holding)
            {
                m_timeAfterHoldPurchase = 0;
                m_holdPurchased = false;
                m_holdPurchasing = false;
            }

            // Accumulate hold time if upgrading.
            if (m_nextMilestoneUpgrade != null)
            {
                // Time accumulates only while held and not just purchased; with m_holdTime 1 at 60
                // fps the purchase fires on about the 61st frame, after which the count resets and
                // m_holdPurchased blocks a repeat until release.
                if (m_holding && !m_holdPurchased)
                {
                    m_accHoldTime += Time.deltaTime;
                    if (m_accHoldTime > m_holdTime)
                    {
                        m_nextMilestoneUpgrade.AttemptToPurchaseMilestone();
                        m_accHoldTime = 0;
                        m_holdPurchased = true;
                        StopPurchaseHoldSfx();
                    }
                }
                else
                {
                    m_accHoldTime = 0;
                }
            }
        }

        // General.
        // ----------------------------------------------------------------------------
        public virtual void OnIconHoldDown()
        {
            // A hold starts only if the button is interactable and the last layout found an
            // unfinished track the profile can afford.
            if (m_upgradeButton.interactable && m_canPurchase)
            {
                m_holding = true;
                StartPurchaseHoldSfx();
            }
        }

        public virtual void OnIconHoldUp()
        {
            m_holding = false;
            StopPurchaseHoldSfx();
        }

        /// <summary>
        /// Leaving the icon cancels the hold like a release does, so Update resets the accumulated
        /// time.
        /// </summary>
        public virtual void OnIconHoverExit()
        {
            m_holding = false;
            StopPurchaseHoldSfx();
        }
        
        /// <summary>
        /// Returns every milestone in m_milestonesAdded to the shared pool and stops the hold
        /// sound.
        /// </summary>
        public void OnRecycle()
        {
            foreach (GameObject milestoneGo in m_milestonesAdded)
            {
                SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.GetMilestonePool().Recycle(milestoneGo);
            }

            m_milestonesAdded.Clear();
            StopPurchaseHoldSfx();
        }

        /// <summary>
        /// Spawned milestones are recorded in m_milestonesAdded, so OnRecycle returns them as well.
        /// </summary>
        public void PrewarmMilestones(int unlockCount)
        {
            for (int mileIdx = 0; mileIdx < unlockCount; mileIdx++)
            {
                GameObject milestoneGo = SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.GetMilestonePool().Spawn(m_singleProgressTrack.transform);
                m_milestonesAdded.Add(milestoneGo);
            }
        }

        /// <summary>
        /// Reads whether the profile allows progress on this track, then runs the layout with 0,
        /// which is the initial pass that spawns and places milestones.
        /// </summary>
        public virtual void Init(UnlockTrackDefinition unlockTrackDef, ScrollRect parentScrollRect, Action trackSpendCmd = null)
        {
            m_canProgress = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetCanProgressOnUnlockTrack(unlockTrackDef.m_Id);
            
            m_unlockTrackDefinition = unlockTrackDef;
            m_onTrackSpendCmd = trackSpendCmd;
            m_parentScrollRect = parentScrollRect;

            UpdateProgressTracks(0);
        }

        /// <summary>
        /// There is no bounds check, because the effect type's integer value indexes the serialized
        /// array directly.
        /// </summary>
        public GameObjectPoolBhv GetVfxGameObjectPool(PooledEffectType effectType)
        {
            return m_vfxPools[(int)effectType];
        }

        /// <summary>
        /// Subclass hook; the default, null reference makes HandleMilestoneSfx fall back to the
        /// regular or max milestone event.
        /// </summary>
        protected virtual EventReference GetOverrideMilestoneEventRef(bool isFirstMilestone)
        {
            return default;
        }
        
        /// <summary>
        /// amountPreviouslySpent is the amount just spent, and 0 marks the initial pass that spawns
        /// and places milestones. Any other value reuses the milestones and plays effects for a
        /// milestone reached exactly.
        /// </summary>
        private void UpdateProgressTracks(float amountPreviouslySpent)
        {
            bool isInitialProgress = amountPreviouslySpent == 0;

            float totalCost = 0;

            float amountSpent = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetProfileValuesForUnlockTrack(m_unlockTrackDefinition.m_Id).GetValue(ProfileValueType.CANDLES);
            
            // The button is active if progress is allowed or candles were already spent on this
            // track.
            bool activateFromPurchase = m_canProgress || amountSpent > 0;
            m_upgradeButton.interactable = activateFromPurchase;

            int unlockCount = m_unlockTrackDefinition.Unlocks.Count;
            if (unlockCount > 0)
            {
                UnlockDefinition lastTrackUnlock = m_unlockTrackDefinition.Unlocks[unlockCount - 1];
                // The cumulative cost up to the last unlock is the whole track's candle cost,
                // which serves as the denominator for position ratios.
                IReadOnlyList<CostSum> totalCostsInTrack = m_unlockTrackDefinition.GetTotalCosts(lastTrackUnlock.m_Id);

                foreach (CostSum cost in totalCostsInTrack)
                {
                    if (cost.ProfileValueType == ProfileValueType.CANDLES)
                    {
                        // Always round up.
                        totalCost += cost.GetProfileValueValue(1);
                    }
                }

                // Track width in local units; a ratio times this gives a milestone's x position.
                float trackWidth = m_singleProgressTrack.GetComponent<RectTransform>().sizeDelta.x;

                if (m_canProgress || amountSpent > 0)
                {
                    float foundCost = 0;
                    
                    float prevCost = 0;
                    float prevPosRatio = 0;
                    float posRatio = 0;

                    float currentMinimums = 0;

                    float newPosRatio = 0;
                    // Stays true until the first milestone the spent candles don't reach. Only
                    // that milestone gets a partial fill and becomes m_nextMilestoneUpgrade.
                    bool capped = true;
                    for (int unlockIdx = 0; unlockIdx < m_unlockTrackDefinition.Unlocks.Count; unlockIdx++)
                    {
                        UnlockDefinition unlockDef = m_unlockTrackDefinition.Unlocks[unlockIdx];
                        // Cumulative candle costs up to this unlock, so foundCost is the total
                        // needed to reach it.
                        IReadOnlyList<CostSum> newTotalCosts = m_unlockTrackDefinition.GetTotalCosts(unlockDef.m_Id);

                        prevCost = foundCost;
                        foundCost = 0;
                        foreach (CostSum cost in newTotalCosts)
                        {
                            if (cost.ProfileValueType == ProfileValueType.CANDLES)
                            {
                                // Always round up.
                                foundCost += cost.GetProfileValueValue(1);
                            }
                        }

                        prevPosRatio = posRatio;

                        GameObject milestoneGameObject = null;

                        if (isInitialProgress)
                        {
                            milestoneGameObject = SingletonMonoBehaviour<AltarOfHopeBhv>.Instance.GetMilestonePool().Spawn(m_singleProgressTrack.transform);
                            if (milestoneGameObject.TryGetComponent(out ScrollToCenterBhv scrollToCenter))
                            {
                                if (m_parentScrollRect != null)
                                {
                                    scrollToCenter.SetScrollRect(m_parentScrollRect);
                                    scrollToCenter.enabled = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER;
                                }
                                else
                                {
                                    scrollToCenter.enabled = false;
                                }
                            }

                            m_milestonesAdded.Add(milestoneGameObject);

                            Vector3 newMilestonePosition = milestoneGameObject.transform.localPosition;

                            // Ratios are raised so each step is at least m_minSize, with the
                            // excess added to currentMinimums. With m_minSize 0.05, a first ratio
                            // of 0.02 becomes 0.05, and a next raw ratio of 0.06 becomes 0.10.
                            posRatio = foundCost / totalCost;
                            float posRatioChange = posRatio - prevPosRatio;
                            if (posRatioChange < m_minSize)
                            {
                                posRatio = prevPosRatio + m_minSize;
                                currentMinimums += m_minSize - posRatioChange;
                            }
                            else if (currentMinimums > 0)
                            {
                                float toGetBack = m_unlockTrackDefinition.Unlocks.Count - unlockIdx;
                                float shrinkBy = currentMinimums / toGetBack;
                                posRatioChange -= shrinkBy;
                                currentMinimums -= shrinkBy;
                            }
                            newMilestonePosition.x = trackWidth * posRatio;
                            newMilestonePosition.y = 0;
                            
                            m_milestonePositions.Add(posRatio);
                            
                            milestoneGameObject.transform.localPosition = newMilestonePosition;
                        }
                        else
                        {
                            // Later passes read milestones and ratios by unlock index, relying on
                            // the initial pass having filled both lists in this order.
                            milestoneGameObject = m_milestonesAdded[unlockIdx];
                            posRatio = m_milestonePositions[unlockIdx];
                        }

                        ProgressTrackMilestoneBhv trackMile = milestoneGameObject.GetComponent<ProgressTrackMilestoneBhv>();

                        // Candles between the previous milestone and this one.
                        float activeCost = foundCost - prevCost;

                        // Check if track progress is overruling us.
                        if (amountSpent >= foundCost)
                        {
                            // A fully reached milestone moves the bar end to its ratio.
                            newPosRatio = posRatio;
                        }
                        else if (capped)
                        {
                            // Example: 30 spent, previous milestone at cost 2 and ratio 0.05, this
                            // one at cost 50 and ratio 0.5. Then midPos = 28/48 ≈ 0.583 and diff =
                            // 0.45, so the bar ends at 0.05 + 0.2625 ≈ 0.31.
                            capped = false;
                            float diff = posRatio - prevPosRatio;
                            float midPos = (amountSpent - prevCost) / activeCost;
                            newPosRatio += midPos * diff;
                            m_nextMilestoneUpgrade = trackMile;
                        }

                        bool isLastMile = unlockIdx == m_unlockTrackDefinition.Unlocks.Count - 1;
                        trackMile.Populate(this, unlockDef, amountSpent, foundCost, isLastMile, activateFromPurchase);
                        
                        // Play all the anims and FX.
                        if (amountSpent == foundCost && !isInitialProgress)
                        {
                            // Effects fire only when this spend lands exactly on a milestone's
                            // cumulative cost, and never on the initial pass, so opening the track
                            // does not replay them.
                            bool firstMile = (unlockIdx == 0);
                            
                            OnMilestoneUnlocked(firstMile, isLastMile);
                            trackMile.PlayCompletionDirector(true);
                        }
                    }

                    // Also tells the track whether this is the initial layout.
                    m_singleProgressTrack.SetValue(newPosRatio, isInitialProgress);
                    // After the loop foundCost holds the whole track's cost, so purchase is
                    // allowed only while the track is unfinished and the profile can afford one
                    // candle.
                    m_canPurchase = amountSpent < foundCost && SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().CanAffordUnlockTrack(m_unlockTrackDefinition.m_Id, ProfileValueType.CANDLES, 1);
                    
                    // Shows the candle icon followed by text such as "30/100".
                    m_dataContextBhv.SetStringValue("track_total_spent", Singleton<Localization>.Instance.GetString("candle_icon", true) + $"{amountSpent}/{foundCost}");
                }
                else
                {
                    m_dataContextBhv.SetStringValue("track_total_spent", "");
                }
            }
            else
            {
                // A track with no unlocks can never be bought.
                m_canPurchase = false;
                m_dataContextBhv.SetStringValue("track_total_spent", "");
            }
        }

        /// <summary>
        /// Virtual so subclasses can change the milestone reaction; the base version plays the bar
        /// animation, sound and narration.
        /// </summary>
        protected virtual void OnMilestoneUnlocked(bool isFirstMilestone, bool isLastMilestone)
        {
            m_singleProgressTrack.PlayBarDirector();
            
            HandleMilestoneSfx(isFirstMilestone, isLastMilestone);
            HandleMilestoneNarration(isFirstMilestone, isLastMilestone);
        }

        public virtual void OnTrackSpendAttempt(float spendValue = 1f)
        {
            // Rejected while the post-hold flag m_holdPurchased is still set.
            if (!m_holdPurchased && m_canPurchase && m_canProgress)
            {
                // On success the layout reruns with spendValue, then the callback runs, the run
                // level refreshes and the spend sound plays.
                if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().TryUnlockTrackSpend(m_unlockTrackDefinition.m_Id, ProfileValueType.CANDLES, spendValue))
                {
                    UpdateProgressTracks(spendValue);
                    m_onTrackSpendCmd?.Invoke();
                    SingletonMonoBehaviour<RunBhv>.Instance.RunManager.UpdateRunLevel();
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_trackSpendEventRef);
                }
                else
                {
                    // When the requested spend fails, the profile's remaining candles are spent on
                    // the track and the layout reruns with that amount.
                    if (m_canPurchase)
                    {
                        float remaining = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES);
                        SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().TryUnlockTrackSpend(m_unlockTrackDefinition.m_Id, ProfileValueType.CANDLES, remaining);
                        UpdateProgressTracks(remaining);
                        m_onTrackSpendCmd?.Invoke();
                        SingletonMonoBehaviour<RunBhv>.Instance.RunManager.UpdateRunLevel();
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_trackSpendEventRef);
                    }
                    else
                    {
                        SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.ALTAR_OF_HOPE_NO_CANDLES);
                    }
                }
            }

            // Runs whether or not anything was bought, clearing hold-purchase state and the hold
            // sound.
            m_holdPurchasing = false;
            StopPurchaseHoldSfx();
        }

        public void SetHoldPurchasing()
        {
            m_holdPurchasing = true;
        }

        /// <summary>
        /// Assumes each milestone object carries a RewardLinkedTooltipBhv.
        /// </summary>
        public void SetMilestoneAutoAnchoringActive(bool active)
        {
            foreach (GameObject milestoneGo in m_milestonesAdded)
            {
                milestoneGo.GetComponent<RewardLinkedTooltipBhv>().SetAutoAnchoringActive(active);
            }
        }

        // Audio.
        // ----------------------------------------------------------------------------
        private void HandleMilestoneSfx(bool isFirstMilestone, bool isLastMilestone)
        {
            // A non-null override from a subclass wins; otherwise the last milestone plays the max
            // event and the others play the regular one.
            EventReference overrideMilestoneEventRef = GetOverrideMilestoneEventRef(isFirstMilestone);
            EventReference milestoneEventRef = overrideMilestoneEventRef.IsNull
                ? (isLastMilestone ? m_trackMilestoneMaxEventRef : m_trackMilestoneEventRef)
                : overrideMilestoneEventRef;

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(milestoneEventRef);

            // Also ends the hold-to-purchase loop.
            StopPurchaseHoldSfx();
        }

        private void HandleMilestoneNarration(bool isFirstMilestone, bool isLastMilestone)
        {
            string currentUnlockTrackId = m_unlockTrackDefinition.m_Id;
            // Narration data comes from the resource database by track ID; a missing entry logs a
            // warning and skips narration.
            ResourceUnlockTrack unlockTrackAsset = Singleton<ResourceDatabaseUnlockTrack>.Instance.GetResource(currentUnlockTrackId);
            if (unlockTrackAsset == null)
            {
                Debug.LogWarning("Couldn't find ResourceUnlockTrack for unlock track ID \"" + currentUnlockTrackId + "\".", gameObject);
                return;
            }

            NarrationType narrationType = null;
            List<string> narratorsTags = null;

            // The final milestone always queues the max narration, limited to the asset's final
            // narrator tag when one is set.
            if (isLastMilestone)
            {
                narrationType = NarrationType.ALTAR_OF_HOPE_UPGRADE_TRACK_MAX;
                if (!string.IsNullOrEmpty(unlockTrackAsset.FinalMilestoneNarrationTag))
                {
                    narratorsTags = new List<string>() { unlockTrackAsset.FinalMilestoneNarrationTag };
                }
            }
            else
            {
                // The first milestone narrates only if the asset allows it, and others use the
                // asset's milestone narration type; if that type is null, nothing is queued.
                bool shouldPlayForFirstMilestone = !isFirstMilestone || unlockTrackAsset.AllowFirstMilestoneNarration;
                if (shouldPlayForFirstMilestone)
                {
                    narrationType = unlockTrackAsset.MilestoneNarrationType;
                }
            }

            if (narrationType != null)
            {
                SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(narrationType, narratorsTags);
            }
        }

        private void StartPurchaseHoldSfx()
        {
            // An unset event reference plays nothing.
            if (!m_trackHoldToPurchaseEventRef.IsNull)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_trackHoldToPurchaseEventRef);
            }
        }

        private void StopPurchaseHoldSfx()
        {
            // Checks playback first, so the many callers can invoke this whether or not the loop
            // is playing.
            if (AudioEventUtils.IsEventPlaying(m_trackHoldToPurchaseEventRef))
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_trackHoldToPurchaseEventRef, true);
            }
        }

        // Gamepad.
        // ----------------------------------------------------------------------------
        public GameObject GetButtonObject()
        {
            // Used for gamepad navigation.
            return m_upgradeButton.gameObject;
        }

        // Localization.
        // ----------------------------------------------------------------------------
        public virtual void HandleLanguageChange()
        {
            // Re-renders each milestone's tooltip in the new language.
            foreach (GameObject milestoneGameObject in m_milestonesAdded)
            {
                ProgressTrackMilestoneBhv trackMile = milestoneGameObject.GetComponent<ProgressTrackMilestoneBhv>();
                trackMile.RefreshTooltip();
            }
        }
    }
}
