/*
 * Drives the embark scene's presentation through a PlayableDirector. On Start, the intro timeline
 * is shown frozen at its first frame. It plays when EMBARK is entered, either at the start or at
 * the end of the transition depending on a serialized flag, and afterwards the embark UI is told
 * the intro has finished. Party spawning and spawn listeners are forwarded to the required
 * PartyPresentationBhv on behalf of EmbarkBhv. Embark plays the outro, and a signal on that
 * timeline calls OnOutroSignalEndEmbark to end the embark.
 */
using System.Collections;
using Assets.Code.Actor;
using Assets.Code.Animation;
using Assets.Code.Game;
using Assets.Code.Presentation;
using Assets.Code.Tests;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Embark
{
    [RequireComponent(typeof(PartyPresentationBhv))]
    [RequireComponent(typeof(PlayableDirector))]
    public class EmbarkControllerBhv : MonoBehaviour, IMonobehaviourValidationTest, IGameModeEnterStart,
        IGameModeEnterComplete
    {
        private PartyPresentationBhv m_partyPresentationBhv;
        private PlayableDirector m_playableDirector;

        [SerializeField] private TimelineAsset m_introTimeline;
        /// <summary>
        /// Chooses whether the intro starts when the transition into EMBARK starts or when it
        /// completes.
        /// </summary>
        [SerializeField] private bool m_playIntroAfterTransition;

        [SerializeField] private TimelineAsset m_outroTimeline;

        [SerializeField] private EmbarkUiBhv m_embarkUiBhv;
        
        private void Awake()
        {
            // RequireComponent ensures both components exist on this object.
            m_partyPresentationBhv = GetComponent<PartyPresentationBhv>();
            m_playableDirector = GetComponent<PlayableDirector>();
        }

        private void Start()
        {
            // Evaluating at time 0 shows the intro's first frame before it actually plays.
            m_playableDirector.time = 0;
            m_playableDirector.playableAsset = m_introTimeline;
            m_playableDirector.Evaluate();
        }

        /// <summary>
        /// Starts the spawn first and then registers the handler, which EmbarkBhv removes after its
        /// first callback.
        /// </summary>
        public void SpawnParty(LightweightListener<ActorBhv> handler)
        {
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.SpawnParty();
                m_partyPresentationBhv.RegisterSpawnHandler(handler);
            }
        }

        public void Unregister(LightweightListener<ActorBhv> handler)
        {
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.UnregisterSpawnHandler(handler);
            }
        }

        public void ForceLoadParty()
        {
            // Fetches the component again because EmbarkBhv can call this on an inactive object
            // whose Awake has not run. No spawn handler is registered here.
            m_partyPresentationBhv = GetComponent<PartyPresentationBhv>();
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.SpawnParty();
            }
        }
        
        public void Embark()
        {
            StartCoroutine(PlayOutro());
        }

        public void SerializedFieldValidationTest()
        {
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_introTimeline, nameof(m_introTimeline), false);
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_outroTimeline, nameof(m_outroTimeline), false);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.EMBARK)
            {
                return;
            }

            // Only one of the two enter callbacks plays the intro, depending on
            // m_playIntroAfterTransition, so it plays once per entry.
            if (!m_playIntroAfterTransition)
            {
                StartCoroutine(PlayIntro());
            }
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.EMBARK)
            {
                return;
            }

            if (m_playIntroAfterTransition)
            {
                StartCoroutine(PlayIntro());
            }
        }
        
        private IEnumerator PlayIntro()
        {
            m_embarkUiBhv.Init();

            m_playableDirector.Play(m_introTimeline);
            // Waits for the director to finish the intro before telling the UI.
            yield return new WaitForPlayableDirector(m_playableDirector);

            m_embarkUiBhv.OnIntroFinished();
        }

        private IEnumerator PlayOutro()
        {
            m_playableDirector.Play(m_outroTimeline);
            
            //embark end is in a signal clip on the outro timeline so don't need to handle it here - and triggering it early here can lead weird state validation failures on game transition
            var outroDuration = (float)m_playableDirector.duration;
            yield return new WaitForSeconds(outroDuration);
            
            m_playableDirector.Stop(); //don't restart outro from GameModeEnterStart 
        }

        public void OnOutroSignalEndEmbark()
        {
            // EndEmbark switches the game mode to DRIVING, which then unloads this scene.
            SingletonMonoBehaviour<EmbarkBhv>.Instance.EndEmbark();
        }
    }
}
