/*
 * Shows a two-actor relationship test cutscene for an affinity connection, then applies the
 * pending relationship. Show blocks the vehicle from driving, notifies subtitles and starts the
 * RunTimeline coroutine. RunTimeline waits out the inn rest widget, fills the data context with
 * the relationship name and actor GUIDs, optionally plays an intro, spawns both actors at the left
 * and right marks, and loads the positive or negative timeline. While that timeline plays, the
 * main camera and other scenes' active canvases are turned off whenever this presentation's camera
 * is active. At the end it applies the relationship, destroys the actors, runs the callback and
 * raises Closed; m_IsShowing holds back game mode exits until then.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Affinity.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Subtitles;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.Affinity.Presentation
{
    [RequireComponent(typeof(PlayableDirector))]
    public class RelationshipTestPresentation : SingletonMonoBehaviour<RelationshipTestPresentation>, IGameModeExitAsyncPreStart
    {
        /// <summary>
        /// Canvases with this tag stay visible while the test hides other scenes' UI.
        /// </summary>
        private const string TAG_ALWAYS_SHOW = "AlwaysShow";

        [SerializeField] string m_DefaultCharacterAnimationState = "idle_neutral";

        /// <summary>
        /// Set in Show and cleared when RunTimeline finishes; GameModeExitAsyncPreStart returns its
        /// inverse.
        /// </summary>
        bool m_IsShowing = false;
        /// <summary>
        /// True only while SpawnActors runs; PauseAndWaitForActors reads it to pause the intro
        /// until both actors have loaded.
        /// </summary>
        bool m_AreActorsLoading = false;
        PlayableDirector m_PlayableDirector;

        [SerializeField] Camera m_Camera;
        [SerializeField] DataContextBhv m_DataContextBhv;
        [SerializeField] Transform m_LeftCharacterPosition = null;
        [SerializeField] Transform m_RightCharacterPosition = null;

        [SerializeField] TimelineAsset m_PositiveTimeline = null;
        [SerializeField] TimelineAsset m_NegativeTimeline = null;
        [SerializeField] PlayableDirector m_IntroPlayableDirector = null;

        [SerializeField] ResourceDatabaseAffinityRelationship m_ResourceDatabaseAffinityRelationship = null;
        
        [Header("CJK Fixes")]
        [SerializeField] Mask m_textLabelMask = null;
        
        /// <summary>
        /// Lazily fetched from this object, which RequireComponent gives a PlayableDirector. It
        /// plays the positive or negative timeline and is separate from the intro director.
        /// </summary>
        private PlayableDirector PlayableDirector
        {
            get
            {
                if (m_PlayableDirector == null)
                {
                    m_PlayableDirector = GetComponent<PlayableDirector>();
                }

                return m_PlayableDirector;
            }
        }
        public Transform LeftCharacterPosition { get { return m_LeftCharacterPosition; } }
        public Transform RightCharacterPosition { get { return m_RightCharacterPosition; } }
        public bool IsShowing { get { return m_IsShowing; } }
        /// <summary>
        /// Set by RunTimeline and read later by ApplyRelationship and the narration signal, so
        /// those need a test to have started.
        /// </summary>
        private AffinityConnection m_currentAffinityConnection;

        IEnumerator RunTimeline(AffinityConnection affinityConnection, bool showIntro, System.Action<AffinityConnection> onCompleted)
        {
            // In inn mode, waits frame by frame until the rest widget stops presenting, so the
            // test does not overlap it.
            if (GameModeMgr.CurrentMode == GameModeType.INN)
            {
                while (InnPresentationBhv.Instance.IsRestWidgetPresenting())
                {
                    yield return null;
                }
            }

            var currentLanguage = Localization.Instance.GetLanguage();
            // The mask is reset on every run: it is disabled when the language relies on fallback
            // fonts and enabled otherwise.
            bool forceFallbackFont = currentLanguage.IsFallbackReliant;
            m_textLabelMask.enabled = !forceFallbackFont;
            
            m_currentAffinityConnection = affinityConnection;
            // The pending relationship is what the test shows; it is only applied after the main
            // timeline ends.
            AffinityRelationshipDefinition affinityRelationshipDefinition = affinityConnection.GetPendingRelationship();
            
            ResourceAffinityRelationship affinityRelationshipResource = m_ResourceDatabaseAffinityRelationship.GetResource(affinityRelationshipDefinition.m_Id);
            m_DataContextBhv.SetStringValue("affinity_name_label", Localization.Instance.GetString(affinityRelationshipResource.LocKey));

            // Exactly two actors are read, ActorGuids[0] and [1], and published as actor_0 and
            // actor_1 for data-bound UI.
            for (int promptIndex = 0; promptIndex < 2; promptIndex++)
            {
                m_DataContextBhv.SetIntValue($"actor_{promptIndex}", (int)affinityConnection.ActorGuids[promptIndex]);
            }


            // The intro starts before the actors spawn, so it runs during loading. It is rewound
            // and evaluated first, and set to stop rather than hold when it reaches its end.
            if (showIntro)
            {
                m_IntroPlayableDirector.time = 0;
                m_IntroPlayableDirector.Evaluate();
                m_IntroPlayableDirector.Play();
                m_IntroPlayableDirector.extrapolationMode = DirectorWrapMode.None;
            }

            // Waits for both actors to load. If PauseAndWaitForActors paused the intro meanwhile,
            // it is resumed just below.
            yield return SpawnActors(affinityConnection, affinityRelationshipResource);

            //resume intro the remainder of the actual play state
            if (showIntro && m_IntroPlayableDirector.state == PlayState.Paused)
            {
                m_IntroPlayableDirector.Resume();
            }

            // Loads the main timeline at time zero without playing it. A missing timeline ends the
            // coroutine here.
            if (!SetupForAffinity(affinityRelationshipResource.IsPositive, false))
            {
                yield break;
            }

            // The main timeline starts only after the intro has finished.
            while (showIntro && PlayableDirectorUtil.IsPlaying(m_IntroPlayableDirector))
            {
                yield return null;
            }

            // Collects the canvases to hide: active ones in other scenes that are not tagged
            // AlwaysShow. Only these are re-enabled later, so canvases that were already off stay
            // off.
            Canvas[] allCanvases = FindObjectsOfType<Canvas>();
            List<Canvas> disabledCanvases = new List<Canvas>(allCanvases.Length);
            foreach (Canvas canvas in allCanvases)
            {
                if (!canvas.isActiveAndEnabled
                    || canvas.gameObject.scene == this.gameObject.scene
                    || canvas.gameObject.CompareTag(TAG_ALWAYS_SHOW))
                {
                    continue;
                } 

                canvas.enabled = false;
                disabledCanvases.Add(canvas);
            }

            Camera mainCamera = Camera.main;
            var cameraData = mainCamera.GetUniversalAdditionalCameraData();
            bool mainCameraIsDisable = false;

            // Reveal and Closing are each raised at most once per run, even if the cameras toggle
            // several times.
            bool triggeredRevealEvent = false, triggeredClosingEvent = false;
            // Called before Play, so the main view is hidden at once. The loop below then follows
            // m_Camera as it turns on or off.
            SetupCameras();

            PlayableDirector.Play();
            EventRelationshipTestShowing.Trigger(affinityConnection, EventRelationshipTestShowing.State.Opening);
            PlayRelationshipTestAudio(affinityRelationshipResource.IsPositive);

            // Each frame: if m_Camera turns off while the main camera is disabled, the main view
            // and canvases come back; if it turns on again, they are hidden again.
            while (PlayableDirectorUtil.IsPlaying(PlayableDirector))
            {
                if (mainCameraIsDisable)
                {
                    if (!m_Camera.isActiveAndEnabled)
                    {
                        ResetCameras();
                    }
                }
                else
                {
                    if (m_Camera.isActiveAndEnabled)
                    {
                        SetupCameras();
                    }
                }

                yield return null;
            }

            // Teardown order: apply the relationship, destroy the actors, restore the main view,
            // then call back before raising Closed.
            ApplyRelationship();
            Unload();
            ResetCameras();
            onCompleted.Invoke(affinityConnection);

            EventRelationshipTestShowing.Trigger(affinityConnection, EventRelationshipTestShowing.State.Closed);

            // Undoes the registration made in Show, so the vehicle may drive again.
            if (MapMgrBhv.HasInstance(false))
                MapMgrBhv.Instance.GetVehicleControl()?.UnregisterCanDriveDelegate(Delegate_CanDrive);

            SubtitlesMgr.Instance.OnRelationshipOnsetClose();

            m_IsShowing = false;

            // Local functions that share the coroutine's locals. mainCameraIsDisable makes each
            // call do nothing when the view is already in the wanted state.
            void SetupCameras()
            {
                if (!mainCameraIsDisable)
                {
                    mainCamera.enabled = false;

                    // Hides the collected canvases again, since ResetCameras may have turned them
                    // back on.
                    foreach (Canvas canvas in disabledCanvases)
                    {
                        canvas.enabled  = false;
                    }

                    ScreenStackBhv.Instance.DisableCanvas(this);

                    mainCameraIsDisable = true;

                    if (!triggeredRevealEvent)
                    {
                        EventRelationshipTestShowing.Trigger(affinityConnection, EventRelationshipTestShowing.State.Reveal);
                        triggeredRevealEvent = true;
                    }
                }
            }

            void ResetCameras()
            {
                if (mainCameraIsDisable)
                {
                    mainCamera.enabled = true;

                    foreach (Canvas canvas in disabledCanvases)
                    {
                        canvas.enabled = true;
                    }

                    ScreenStackBhv.Instance.EnableCanvas(this);

                    mainCameraIsDisable = false;

                    if (!triggeredClosingEvent)
                    {
                        EventRelationshipTestShowing.Trigger(affinityConnection, EventRelationshipTestShowing.State.Closing);
                        triggeredClosingEvent = true;
                    } 
                }
            }
        }

        IEnumerator SpawnActor(uint actorGuid, Transform position, ResourceAffinityRelationship affinityRelationshipResource)
        {
            // Creates the actor at its marker, on the marker's layer, with a setup name chosen by
            // whether the relationship is positive, then waits until it has loaded.
            ActorBhv actorBhv = ActorCreateGameObjectBhv.Instance.CreateActorGameObject(actorGuid, position, position.gameObject.layer, affinityRelationshipResource.IsPositive ? "relationship_test_positive" : "relationship_test_negative", false);
            yield return new WaitForActorsToLoad(actorBhv);
        }

        IEnumerator SpawnActors(AffinityConnection affinityConnection, ResourceAffinityRelationship affinityRelationship)
        {
            m_AreActorsLoading = true;

            // Actors load one after another: index 0 at the left mark, index 1 at the right.
            for (int i = 0; i < 2; ++i)
            {
                uint guid = affinityConnection.ActorGuids[i];
                Transform trans = i == 0 ? m_LeftCharacterPosition : m_RightCharacterPosition;

                yield return SpawnActor(guid, trans, affinityRelationship);
            }
            m_AreActorsLoading = false;
        }

        /// <summary>
        /// Destroys every ActorBhv under this object, inactive ones included. Show calls it first
        /// to clear a previous run, and Unload calls it at the end.
        /// </summary>
        private void DestroyActors()
        {
            ActorBhv[] actors = GetComponentsInChildren<ActorBhv>(true);
            for (int i = actors.Length - 1; i > -1; --i)
            {
                Destroy(actors[i].gameObject);
            }
        }

        public void ApplyRelationship()
        {
            // Does nothing when the connection has no pending relationship.
            if (m_currentAffinityConnection.GetHasPendingRelationship()) {
                m_currentAffinityConnection.ApplyPendingRelationship();
            }
        }
        
        /// <summary>
        /// With play true, starts the chosen timeline at once. Otherwise it stops the director and
        /// loads the timeline at time zero, evaluated so the first frame shows without playing.
        /// Hold keeps the last frame after the end. Returns false and logs an error if the timeline
        /// is not assigned.
        /// </summary>
        public bool SetupForAffinity(bool isPositive, bool play)
        {
            TimelineAsset targetTimeline = isPositive ? m_PositiveTimeline : m_NegativeTimeline;
            string name = isPositive ? nameof(m_PositiveTimeline) : nameof(m_NegativeTimeline);
            if (targetTimeline == null)
            {
                Debug.LogError("Timeline missing for " + name + ", can not show", this);
                return false;
            }

            PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;

            if (play)
            {
                PlayableDirector.Play(targetTimeline);
            }
            else
            {
                PlayableDirector.Stop();
                PlayableDirector.time = 0;
                PlayableDirector.playableAsset = targetTimeline;
                PlayableDirector.Evaluate();
            }
            
            return true;
        }

        void PlayRelationshipTestAudio(bool isPositive)
        {
            var audioName = isPositive ? AudioPathsBhv.RelationshipTestPositive : AudioPathsBhv.RelationshipTestNegative;
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(audioName, 8);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Destroys any spawned test actors if this object goes away.
            Unload();
        }

        /// <summary>
        /// Clears leftover actors, marks the test as showing, stops and blocks the vehicle, and
        /// starts the coroutine. onCompleted receives the connection once the main timeline ends.
        /// </summary>
        public void Show(AffinityConnection affinityConnection, bool showIntro, System.Action<AffinityConnection> onCompleted)
        {
            DestroyActors();
            m_IsShowing = true;
            
            if (MapMgrBhv.HasInstance(false))
            {
                IVehicleControl vehicleControl = MapMgrBhv.Instance.GetVehicleControl();
                if (vehicleControl != null)
                {
                    // Stop the vehicle if its moving since it will be affected by the slow time mode, making it appear as if it is driving very slowly.
                    // E.g. For Hard Brake Event: vehicle goes into SLOW mode, it slows to a stop as would be expected, then the Relationship event loads and the vehicle drives very slowly.
                    vehicleControl.ForceStop(false);
                    vehicleControl.RegisterCanDriveDelegate(Delegate_CanDrive);
                }
            }

            SubtitlesMgr.Instance.OnRelationshipOnsetStart();

            StartCoroutine(RunTimeline(affinityConnection, showIntro, onCompleted));
        }

        /// <summary>
        /// Registered as the can-drive check while a test shows; it always refuses, so the vehicle
        /// stays stopped.
        /// </summary>
        private bool Delegate_CanDrive()
        {
            return false;
        }

        private void Unload()
        {
            DestroyActors();
        }
        
        /// <summary>
        /// Queues relationship-test narration for the pending relationship's id, using the
        /// connection stored by RunTimeline.
        /// </summary>
        public void OnRelationshipTestNarrationSignal()
        {
            var targetPendingRelationship = m_currentAffinityConnection.GetPendingRelationship();

            IReadOnlyList<string> affinityRelationshipIdsToUnlock = new List<string> { targetPendingRelationship.m_Id };
            SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.RELATIONSHIP_TEST, affinityRelationshipIdsToUnlock);
        }

        /// <summary>
        /// Pauses the intro only while actors are still loading; RunTimeline resumes it after
        /// SpawnActors.
        /// </summary>
        public void PauseAndWaitForActors()
        {
            if (m_AreActorsLoading)
            {
                m_IntroPlayableDirector.Pause(); 
            }
        }

        /// <summary>
        /// Game mode exits wait while a test is showing.
        /// </summary>
        public bool GameModeExitAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode)
        {
            return !m_IsShowing;
        }
    }
}
