/*
 * Shows one quirk gained during a run as a card that starts hidden and is revealed by a click.
 * Init fills the labels, sprite and tooltip through the DataContextBhv. It then either loops the
 * idle timeline or, for an entry already revealed, goes straight through OnClick. OnClick plays
 * the positive or negative reveal timeline once, and the fade and audio signal handlers swap in
 * the final sprite, enable the quirk tooltip and play the reveal sound at most once. Pointer and
 * selection events drive a hover-enter, hover-idle, hover-exit cycle on the same PlayableDirector,
 * chained through its stopped event, and have no effect once the card is clicked.
 */
using Assets.Code.UI.Elements;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine;
using Assets.Code.Quirk;
using Assets.Code.UI.Tooltips;
using Assets.Code.Locale;
using TMPro;
using UnityEngine.EventSystems;
using System;
using Assets.Code.Actor;
using Assets.Code.Run.RunLogEntry;
using Assets.Code.Source;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Run;
using Assets.Code.Campaign;
using Assets.Code.UI.Widgets;
using Assets.Code.UI.Managers;
using Assets.Code.Library;
using Assets.Code.Audio;
using FMODUnity;

namespace Assets.Code.UI.RunLog {

    public class QuirkLogEntryBhv : LogEntryBhv, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {

        // Quirk Tags
        private const string NEGATIVE_TAG = "negative";
        private const string DISEASE_TAG = "disease";

        [SerializeField]
        private PlayableDirector m_director;
        [SerializeField]
        private PlayableAsset m_idleTimeline;
        [SerializeField]
        private PlayableAsset m_positiveClickTimeline;
        [SerializeField]
        private PlayableAsset m_negativeClickTimeline;
        [SerializeField]
        private PlayableAsset m_hoverEnterTimeline;
        [SerializeField]
        private PlayableAsset m_hoverIdleTimeline;
        [SerializeField]
        private PlayableAsset m_hoverExitTimeline;
        [SerializeField]
        private Sprite m_initialSprite;
        [SerializeField]
        private Sprite m_positiveSprite;
        [SerializeField]
        private Sprite m_negativeSprite;
        [SerializeField]
        private Sprite m_diseaseSprite;
        [SerializeField]
        private QuirkTooltipBhv m_tooltipBhv;
        [SerializeField]
        private TextMeshProUGUI m_gainedLabel;
        [SerializeField]
        private TextMeshProUGUI m_quirkLabel;
        [SerializeField]
        private LocalizedTextTooltipBhv m_clickToRevealTooltip;

        [Header("Language Fixes")]
        [SerializeField]
        private Mask m_textMaskObj;
        [SerializeField]
        private GameObject m_buttonPrompt;
        [SerializeField]
        private GameObject m_textSheenObj;

        // Data
        private QuirkDefinition m_quirkDef;
        private DataContextBhv m_dataContextBhv;
        private QuirkLogEntry m_quirkLogEntry;
        /// <summary>
        /// Set by OnClick and cleared by Init and OnRecycle; once true, further clicks and all
        /// hover and selection events are ignored.
        /// </summary>
        private bool m_clicked = false;
        /// <summary>
        /// True only for entries that were not yet revealed when Init ran, and cleared on first
        /// use, so the reveal sound plays at most once and never for a card restored as already
        /// revealed.
        /// </summary>
        private bool m_canPlaySfx = false;

        /// <summary>
        /// Checks only for the "positive" tag, so a quirk with none of the three tags counts as not
        /// positive: it plays the negative click timeline and negative reveal sound, yet
        /// OnQuirkFadePopulateSignal gives it the positive sprite.
        /// </summary>
        private bool IsPositiveQuirk => m_quirkDef != null && ListUtils.Contains(m_quirkDef.Tags, "positive");

        public void Init(QuirkDefinition quirk, QuirkLogEntry logEntry) {
            bool isLangFallbackReliant = Localization.Instance.GetLanguage().IsFallbackReliant;
            // Languages that rely on font fallback get the text mask and the sheen turned off.
            m_textMaskObj.enabled = !isLangFallbackReliant;
            m_textSheenObj.SetActive(!isLangFallbackReliant);

            m_dataContextBhv = GetComponent<DataContextBhv>();
            m_quirkDef = quirk;
            m_quirkLogEntry = logEntry;
            m_clicked = false;

            ActorDataClass quirkActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(logEntry.ActorLogData.ActorDataClassId);

            // The tooltip is filled only after it has started, and it stays disabled until
            // OnQuirkFadePopulateSignal enables it, so the quirk cannot be inspected before the
            // reveal.
            m_tooltipBhv.AddPostStartCallback(() => {
                m_tooltipBhv.Populate(m_quirkDef, quirkActorDataClass);
            });
            m_tooltipBhv.enabled = false;

            // The placeholder sprite is shown until OnQuirkFadePopulateSignal replaces it.
            m_dataContextBhv.SetSpriteValue("quirk_sprite", m_initialSprite);

            string actorGender = null;
            ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(m_quirkLogEntry.ActorLogData.ActorDataClassId);
            if (actorDataClass != null) {
                actorGender = actorDataClass.m_LocalizationGender;
            }

            string nameString = QuirkDescription.GetNameString(m_quirkDef, actorGender);
            string actorName = m_quirkLogEntry.ActorLogData.ActorName;

            // Try to get an updated actor name, as this can change during the run
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_quirkLogEntry.ActorLogData.ActorGuid);
            if (actor != null && !string.IsNullOrEmpty(actor.ActorName)) {
                actorName = actor.ActorName;
            }

            // If neither the live actor nor the log entry has a name, the localized string for the
            // actor class id is used instead.
            if (string.IsNullOrEmpty(actorName)) {
                actorName = Localization.Instance.GetString(m_quirkLogEntry.ActorLogData.ActorDataClassId);
            }

            m_dataContextBhv.SetStringValue("gained_label", Localization.Instance.GetSubstitutedText(Localization.Instance.GetString("run_log_actor_label"), "${hero_name}", actorName));
            m_dataContextBhv.SetStringValue("quirk_label", Localization.Instance.GetSubstitutedText(Localization.Instance.GetString("run_log_quirk_label"), "${quirk_id}", nameString));

            // The same substituted strings go both to the data context and directly to the two
            // labels.
            m_gainedLabel.text = Localization.Instance.GetSubstitutedText(Localization.Instance.GetString("run_log_actor_label"), "${hero_name}", actorName);
            m_quirkLabel.text = Localization.Instance.GetSubstitutedText(Localization.Instance.GetString("run_log_quirk_label"), "${quirk_id}", nameString);

            // Stays false when the entry has no source type or the description comes back empty;
            // the source label is then cleared, so a recycled card keeps no earlier source text.
            bool isFound = false;

            if (logEntry.SourceType != null) {
                string sourceDescription = SourceDescription.GetSourceDescription(m_quirkLogEntry.SourceType, m_quirkLogEntry.SourceId, actorGender);
                if (!string.IsNullOrEmpty(sourceDescription)) {
                    isFound = true;
                    m_dataContextBhv.SetStringValue("source_label", Localization.Instance.GetSubstitutedText(Localization.Instance.GetString("run_log_source_label"), "${source_id}", sourceDescription));
                }
            }

            if(!isFound) {
                m_dataContextBhv.SetStringValue("source_label", string.Empty);
            }

            // For entries that are already revealed, OnClick below runs at once, calls Reveal
            // again and plays the click timeline from the start, while m_canPlaySfx is false, so
            // no reveal sound plays.
            m_canPlaySfx = !logEntry.Revealed;

            if (logEntry.Revealed) {
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director);
                OnClick();
            } else {
                m_director.extrapolationMode = DirectorWrapMode.Loop;
                m_director.Play(m_idleTimeline);
            }

            m_clickToRevealTooltip.enabled = !logEntry.Revealed;

            // Force any content size fitters to refresh before showing, as the tweens
            // are buggy with unset values - the content size fitters wont have been
            // calculated yet
            ContentSizeFitter[] contentFitters = this.GetComponentsInChildren<ContentSizeFitter>();
            // Every child fitter is rebuilt first and the entry's own rect last.
            foreach (ContentSizeFitter fitter in contentFitters) {
                LayoutRebuilder.ForceRebuildLayoutImmediate(fitter.transform as RectTransform);
                fitter.SetLayoutHorizontal();
                fitter.SetLayoutVertical();
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
        }

        public void OnClick() {
            // One-shot until Init or OnRecycle clears m_clicked.
            if (m_clicked) {
                return;
            }

            m_clicked = true;

            m_quirkLogEntry.Reveal();
            m_clickToRevealTooltip.enabled = false;

            // The director is stopped and reset, the hover idle timeline included, so a hover loop
            // cannot keep running under the reveal.
            m_director.Stop();
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_hoverIdleTimeline);

            // With no extrapolation the click timeline plays once and does not loop.
            m_director.extrapolationMode = DirectorWrapMode.None;
            PlayableAsset asset = m_negativeClickTimeline;
            if (IsPositiveQuirk) {
                asset = m_positiveClickTimeline;
            }
            m_director.Play(asset);
            m_buttonPrompt.SetActive(false);
        }

        /// <summary>
        /// Tag precedence is disease, then negative, then positive as the default, so a quirk
        /// tagged both disease and negative gets the disease sprite. It also enables the quirk
        /// tooltip that Init disabled.
        /// </summary>
        public void OnQuirkFadePopulateSignal() {
            if (ListUtils.Contains(m_quirkDef.Tags, DISEASE_TAG)) {
                m_dataContextBhv.SetSpriteValue("quirk_sprite", m_diseaseSprite);
            } else if (ListUtils.Contains(m_quirkDef.Tags, NEGATIVE_TAG)) {
                m_dataContextBhv.SetSpriteValue("quirk_sprite", m_negativeSprite);
            } else {
                m_dataContextBhv.SetSpriteValue("quirk_sprite", m_positiveSprite);
            }

            m_tooltipBhv.enabled = true;
        }

        /// <summary>
        /// Plays the positive or negative reveal sound once per unrevealed card; later calls, and
        /// calls for cards that were already revealed at Init, do nothing.
        /// </summary>
        public void OnRevealAudioSignal() {
            if (m_canPlaySfx) {
                m_canPlaySfx = false;
                EventReference audio = IsPositiveQuirk ? AudioPathsBhv.RunLogQuirkRevealPositive : AudioPathsBhv.RunLogQuirkRevealNegative;
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(audio, 8);
            }
        }

        public override void OnRecycle() {
            base.OnRecycle();
            // Resets the click and idle timelines and allows clicks and hover again; labels,
            // sprites and the stored entry stay as they are until the next Init.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_positiveClickTimeline);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_idleTimeline);
            m_clicked = false;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            if (m_clicked) {
                return;
            }

            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_idleTimeline);
            m_director.extrapolationMode = DirectorWrapMode.None;
            // With extrapolation None the director stops at the end of the hover-enter timeline,
            // which fires OnHoverEnterComplete to start the looping hover idle.
            m_director.stopped += OnHoverEnterComplete;
            m_director.Play(m_hoverEnterTimeline);
        }

        public void OnHoverEnterComplete(PlayableDirector director) {
            // Unsubscribes first, so the handler fires once per hover enter.
            m_director.stopped -= OnHoverEnterComplete;
            m_director.extrapolationMode = DirectorWrapMode.Loop;
            m_director.Play(m_hoverIdleTimeline);
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (m_clicked) {
                return;
            }

            // Drops any pending hover-enter completion so it cannot start the hover idle loop
            // after the pointer has left, then chains OnHoverExit onto the end of the exit
            // timeline.
            m_director.stopped -= OnHoverEnterComplete;
            m_director.stopped += OnHoverExit;
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_idleTimeline);
            m_director.extrapolationMode = DirectorWrapMode.None;
            m_director.Play(m_hoverExitTimeline);
        }

        public void OnHoverExit(PlayableDirector director) {
            m_director.stopped -= OnHoverExit;
            // Returns to the looping idle timeline once the exit animation has ended.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_hoverIdleTimeline);
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_director, m_idleTimeline);
            m_director.extrapolationMode = DirectorWrapMode.Loop;
            m_director.Play(m_idleTimeline);
        }

        public void OnSelect(BaseEventData data) {
            // Controller or keyboard selection reuses the pointer hover path; the handlers never
            // read the event data, so null is passed.
            OnPointerEnter(null);
        }

        public void OnDeselect(BaseEventData data) {
            OnPointerExit(null);
        }

    }

}
