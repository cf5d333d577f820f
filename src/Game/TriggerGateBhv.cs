/*
 * Plays the biome title sequence when the gate is triggered and restores driving state when it
 * ends. Execute pauses pop text, hides the driving UI and puts the localized biome label into the
 * data context. It then enables the node camera and letterbox objects and plays the timeline with
 * OnTimelineComplete subscribed to its stopped event. OnTimelineComplete undoes the pause and UI
 * changes, starts the minimap scout pulse and may show the last-chance warning. OnDisable and
 * OnDestroy also call it if the timeline started but never finished, and m_timelineCompleted makes
 * it run only once.
 */
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Triggers;
using Assets.Code.Run;
using static Assets.Code.Run.RunManager;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Cinemachine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace Assets.Code.Game
{
    [Serializable]
    public class TriggerGateBhv : TriggerBhv
    {
        #region Members

        [SerializeField] private DataContextBhv m_DataContextBhv;
        [SerializeField] private CinemachineVirtualCamera m_nodeCamera;
        [SerializeField] private PlayableDirector m_PlayableDirector;
        [SerializeField] private List<GameObject> m_letterboxObjects;

        /// <summary>
        /// False while the sequence runs. IsExecuting reports its inverse, so the gate also reads
        /// as executing before Execute has run.
        /// </summary>
        private bool m_timelineCompleted;

        #endregion //Members

        #region Methods

        void Start()
        {

        }

        public override void Execute()
        {
            // The request is keyed by this component and released in OnTimelineComplete.
            PopTextManager.Instance.AddPauseRequest(this);

            CommonUiBhv.Instance.HideMinimap();
            ScreenStackBhv.Instance.Clear();
            GameUIBhv.Instance.SetDrivingUIActive(false);

            GameUIBhv.Instance.GetDrivingVignette().SetInactive();
            BiomeType currentBiome = RunBhv.ActiveBiome;
            // The localization key is the biome_name_ prefix followed by the current biome's
            // string form.
            m_DataContextBhv.SetStringValue("biome_label", Localization.Instance.GetString("biome_name_"+ currentBiome, true));

            m_nodeCamera.enabled = true;

            foreach (GameObject go in m_letterboxObjects)
            {
                go.SetActive(true);
            }

            // Reset before subscribing so that a repeated Execute runs the completion steps again;
            // the handler removes itself when it fires.
            m_timelineCompleted = false;
            m_PlayableDirector.stopped += OnTimelineComplete;

            m_PlayableDirector.Play();

            EventBiomeTitleStateChanged.Trigger(true);
        }

        private void OnDestroy()
        {
            // A nonzero time means the timeline was started. Finishing it here keeps the pause
            // request and hidden driving UI from outliving the gate.
            if (m_PlayableDirector != null && m_PlayableDirector.time > 0 && !m_timelineCompleted)
            {
                OnTimelineComplete(m_PlayableDirector);
            }
        }

        private void OnDisable()
        {
            if (m_PlayableDirector != null && m_PlayableDirector.time > 0 && !m_timelineCompleted)
            {
                OnTimelineComplete(m_PlayableDirector);
            }
        }

        public void OnTimelineComplete(PlayableDirector director)
        {
            // Stops a second run, for example when the stopped event arrives after OnDisable or
            // OnDestroy already completed the sequence.
            if (m_timelineCompleted)
            {
                return;
            }

            m_PlayableDirector.stopped -= this.OnTimelineComplete;
            m_timelineCompleted = true;

            GameUIBhv.Instance.SetDrivingUIActive(true);
            GameUIBhv.Instance.UpdateDoomWidget(true, false);
            GameUIBhv.Instance.GetDrivingVignette().SetVignette(true);

            PopTextManager.Instance.RemovePauseRequest(this);
            EventBiomeTitleStateChanged.Trigger(false);

            BiomeType currentBiome = RunBhv.ActiveBiome;
            // Optional and end biomes get no scout pulse.
            if (currentBiome.m_SubType != BiomeSubType.OPTIONAL && currentBiome.m_SubType != BiomeSubType.END)
            {
                MapMgrBhv.Instance.GetMinimapMgr().StartScoutPulse();
            }
            // Three conditions must all hold: no biome override is set, the current biome is not
            // the end biome, and the next biome is.
            if (!Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride() && currentBiome.m_SubType != BiomeSubType.END && RunBhv.Instance.RunManager.GetIsNextBiomeEndBiome())
            {
                // if we are at a biome that isn't the end, and the next biome is the final biome, check for last chance
                ItemSlotType stageCoachSlotType = RunBhv.Instance.GetEndBiomeRequiredStageCoachItemSlotType();
                // When there is no required slot type, the warning is skipped.
                if (stageCoachSlotType != null)
                {
                    if (RunBhv.Instance.GetItemSlotCount(stageCoachSlotType) == 0)
                    {
                        // the player doesn't have what they need for the end biome, show the Last Chance Trophy (Guide warning) widget
                        GameUIBhv.Instance.ShowLastChanceTrophyBiomeAnim();
                    }
                }
            }
        }

        public void FollowVehicleSignal()
        {
            // Points the node camera at the vehicle's own look-at and follow targets so the shot
            // tracks the vehicle.
            IVehicleControl vehicleControl = MapMgrBhv.Instance.GetVehicleControl();
            m_nodeCamera.LookAt = vehicleControl.CameraLookAtTarget;
            m_nodeCamera.Follow = vehicleControl.CameraFollowTarget;
        }

        public override bool IsExecuting()
        {
            return !m_timelineCompleted;
        }
        #endregion // Methods
    }
}
