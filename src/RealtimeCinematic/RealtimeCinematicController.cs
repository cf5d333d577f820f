/*
 * Plays a Timeline cinematic when the game enters the realtime cinematic mode and hands control to
 * combat afterwards. Start rewinds the director and evaluates the timeline so its first frame is
 * posed before playback. The async pre-start hook spawns the party once and reports readiness only
 * when the party presenter has stopped loading. Playback then starts on enter-start or on
 * enter-complete, as chosen by m_playIntroAfterTransition. When the playback coroutine ends it
 * switches the mode to combat. Exiting the cinematic mode stops the director and loads the combat
 * scenario.
 */
using System.Collections;
using Assets.Code.Animation;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Presentation;
using Assets.Code.Run;
using Assets.Code.Tests;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.RealtimeCinematic
{
    [RequireComponent(typeof(PartyPresentationBhv), typeof(PlayableDirector))]
    public class RealtimeCinematicController : MonoBehaviour, IMonobehaviourValidationTest, IGameModeEnterAsyncPreStart, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitComplete
    {
        private PartyPresentationBhv m_partyPresentationBhv;

        private PlayableDirector m_playableDirector;

        /// <summary>
        /// Set on the first pre-start call for the cinematic mode, so repeated readiness checks
        /// spawn the party only once; nothing in this class clears it again.
        /// </summary>
        private bool m_partySpawned;
        [SerializeField]
        private TimelineAsset m_timeline;

        [SerializeField]
        private bool m_playIntroAfterTransition;

        private void Awake()
        {
            m_partyPresentationBhv = GetComponent<PartyPresentationBhv>();
            m_playableDirector = GetComponent<PlayableDirector>();
        }

        private void Start()
        {
            m_playableDirector.time = 0;
            m_playableDirector.playableAsset = m_timeline;
            // Evaluate applies time zero without playing, so the scene shows the timeline's first
            // frame until Play is called.
            m_playableDirector.Evaluate();            
        }

        public void SpawnParty(LightweightListener<Actor.ActorBhv> handler)
        {
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.SpawnParty();
                m_partyPresentationBhv.RegisterSpawnHandler(handler);
            }
        }

        public void Unregister(LightweightListener<Actor.ActorBhv> handler)
        {
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.UnregisterSpawnHandler(handler);
            }
        }

        /// <summary>
        /// Looks up the presenter itself instead of relying on Awake having assigned the field,
        /// then spawns without registering any handler.
        /// </summary>
        public void ForceLoadParty()
        {
            m_partyPresentationBhv = GetComponent<PartyPresentationBhv>();
            if (m_partyPresentationBhv != null)
            {
                m_partyPresentationBhv.SpawnParty();
            }
        }

        public void SerializedFieldValidationTest()
        {
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_timeline, "m_timeline");
        }

        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            bool ready = true;
            if (nextGameMode == GameModeType.REALTIME_CINEMATIC)
            {
                if (!m_partySpawned)
                {
                    m_partySpawned = true;
                    m_partyPresentationBhv.SpawnParty();
                }
                // Not ready while the presenter is still loading; for any other target mode this
                // hook is always ready.
                ready = !m_partyPresentationBhv.IsLoading;
            }
            return ready;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.REALTIME_CINEMATIC)
                return;

            // Exactly one of the enter-start and enter-complete hooks starts playback, decided by
            // this flag.
            if (!m_playIntroAfterTransition)
            {
                StartCoroutine(Play());
            }
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.REALTIME_CINEMATIC)
                return;

            if (m_playIntroAfterTransition)
            {
                StartCoroutine(Play());
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.REALTIME_CINEMATIC)
                return;

            m_playableDirector.Stop();
            SingletonMonoBehaviour<RunBhv>.Instance.LoadCombatScenario();
        }

        private IEnumerator Play()
        {
            m_playableDirector.Play(m_timeline);

            yield return new WaitForPlayableDirector(m_playableDirector);

            // Runs only after the wait on the director has completed.
            Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);
        }
    }
}
