/*
 * Applies an environment lighting container to this object whenever one of the chosen triggers
 * fires. The triggers are: on enable, when a scene loads additively, when this object's own scene
 * becomes active, or when a game mode in compatibleModes starts. Subscriptions and Unsubscriptions
 * are the base class hooks for attaching and detaching the scene manager callbacks, which also run
 * in the editor because SubscribeToEditor is true. Every trigger goes through Initialize, which
 * applies data only when setLightingData is set and a container is assigned.
 */
using Assets.Code.Game;
using Assets.Code.Rendering.Lighting;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Initializes custom fog.
    /// </summary>
    [ExecuteAlways]
    public class CustomFogBhv : XBehavior, IGameModeEnterStart
    {
        /// <summary>
        /// Unlike the other triggers this one defaults to on, so additive loads reapply the
        /// lighting unless it is switched off.
        /// </summary>
        [SerializeField] private bool setOnSceneAdded = true;

        [Header ("When to initialize")]
        [SerializeField] [Min (0f)] private float delay;
        [SerializeField] private bool setOnEnable;
        [SerializeField] private bool setOnActiveScene;
        [SerializeField] public bool setOnMode;

        [Header ("What to initialize")]
        public List<GameModeType> compatibleModes = new List<GameModeType> { GameModeType.DRIVING, GameModeType.COMBAT };
        public bool setLightingData;
        public EnvironmentLightingContainer lightingData;

        [Header ("Debug")]
        [SerializeField] private bool verbose;

        private IEnumerator editorRoutine;

        protected override float UnityTime => Time.unscaledDeltaTime;
        public override bool Verbose => verbose;
        protected override bool SubscribeToEditor => true;

        protected override void Subscriptions()
        {
            // This runs before the scene callbacks are attached, so enabling applies the lighting
            // without waiting for any scene event.
            if (setOnEnable)
            {
                Log ("Setting on enable");
                Initialize();
            }

            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            SceneManager.sceneLoaded += OnSceneAdded;

            Log ("Subscribed to scene management callbacks");
        }

        protected override void Unsubscriptions()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            SceneManager.sceneLoaded -= OnSceneAdded;

            Log ("Unsubscribed from scene management callbacks");
        }

        private void OnSceneAdded (Scene next, LoadSceneMode loadMode)
        {
            // Single-mode loads are ignored, and the check does not look at which scene was added.
            if (setOnSceneAdded && loadMode == LoadSceneMode.Additive)
            {
                // activating additive was causing the camera fog settings to be reverted through another system, causing the test scenes to have different fog than mission scenes
                Log ("Setting on scene {0} added.", next.name);
                Initialize();
            }
        }

        private void OnActiveSceneChanged (Scene current, Scene next)
        {
            // Only the scene that holds this object counts, so other scenes becoming active leave
            // the lighting alone.
            if (setOnActiveScene && next == gameObject.scene)
            {
                Log ("Setting on active scene {0}.", next.name);
                Initialize();
            }
        }

        public void OnGameModeEnterStart (GameModeType enteringGameMode, bool isLoad)
        {
            if (setOnMode)
            {
                // With the default list, only DRIVING and COMBAT reapply the data.
                if (compatibleModes.Contains (enteringGameMode))
                {
                    Log ("Setting on compatible game mode {0}", enteringGameMode);
                    Initialize();
                }
            }
        }

        private void Initialize()
        {
            SetLightingData();
        }

        private void SetLightingData()
        {
            if (setLightingData && lightingData)
            {
                Log ("Apply lighting data {0}", lightingData.name);
                // The lighting data is applied with this object as its target.
                lightingData.Data.Apply (gameObject);
            }
        }
    }
}
