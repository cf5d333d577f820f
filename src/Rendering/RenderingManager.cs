/*
 * Picks the supported screen resolution nearest to a stored or requested size, then applies that
 * resolution's outline pass settings to the outline features of the active Universal pipeline's
 * renderers. Initialize reads the pipeline asset and its renderer list, loads the saved width and
 * height from PlayerPrefs, and sizes RTHandles. It then picks the resolution and the outline
 * settings. Resolution events redo the last two steps, and quality events re-read the pipeline
 * before reapplying the outlines. The renderer list and the current resolution must both be set
 * before ChangeOutlineFeatureResolution runs, because it loops over the one and matches against
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering
{
    public class RenderingManager : SingletonMonoBehaviour<RenderingManager>, IGameModeEnterStart, IGameModeExitStart
    {
        public const int MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_WIDTH = 1280;
        public const int MINIMUM_ALLOWABLE_SCREEN_RESOLUTION_HEIGHT = 720;

        public const string PLAYER_PREFS_RESOLUTION_HEIGHT_KEY = "RHResolutionHeight";
        public const string PLAYER_PREFS_RESOLUTION_WIDTH_KEY = "RHResolutionWidth";
        public const string PLAYER_PREFS_REFRESH_RATE_KEY = "RHRefreshRate";

        [Header("RENDER PIPELINE")]
        [SerializeField, ReadOnly]
        private UniversalRenderPipelineAsset currentRenderPipeline;

        [Header("SCREEN RESOLUTION")]
        [SerializeField, ReadOnly]
        private ScreenResolution currentScreenResolution;

        [SerializeField, ReadOnly]
        private ScreenResolutions supportedScreenResolutions;

        [Header("OUTLINE PASS")]
        [SerializeField, ReadOnly]
        private OutlinePassSettings currentOutlinePassSettings;

        [Header("PLATFORM")]
        [SerializeField, ReadOnly]
        private RuntimePlatform platform = RuntimePlatform.WindowsPlayer;

        /// <summary>
        /// Working resolution. Initialize and each resolution-change event overwrite it before it
        /// is matched against the supported list, so these defaults only hold until then.
        /// </summary>
        private int m_width = 1280;
        private int m_height = 720;

        /// <summary>
        /// Starts empty, so if no pipeline asset has been found, ChangeOutlineFeatureResolution
        /// runs zero iterations instead of touching a null array.
        /// </summary>
        private ScriptableRendererData[] m_forwardRenderers = new ScriptableRendererData[0];

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            // The order matters: the renderer list must exist before
            // ChangeOutlineFeatureResolution walks it, and currentRenderPipeline must be set
            // before DetermineForwardRenderers reads from it.
            DeterminePlatform();
            DetermineCurrentRenderPipeline();
            DetermineForwardRenderers();

            // RTHandles gets the saved size as both its initial and reference size, before that
            // size is snapped to a supported resolution below.
            m_width = PlayerPrefs.GetInt(PLAYER_PREFS_RESOLUTION_WIDTH_KEY);
            m_height = PlayerPrefs.GetInt(PLAYER_PREFS_RESOLUTION_HEIGHT_KEY);
            RTHandles.Initialize(m_width, m_height);
            RTHandles.SetReferenceSize(m_width, m_height);

            // Snapping comes before the outline step because outline entries are looked up by the
            // chosen ScreenResolution, not by the raw width and height.
            DetermineCurrentScreenResolution();
            ChangeOutlineFeatureResolution();
            GraphicsOptionUtils.InitGraphicsOptions();

            // Registered only after the first full setup. DoShutdown removes the same two
            // handlers.
            EventManager.AddListener<EventResolutionChanged>(HandleEventResolutionChanged);
            EventManager.AddListener<Game.Events.EventQualitySettings>(HandleEventQualitySettingsChanged);
        }
        protected override void DoShutdown()
        {
            base.DoShutdown();
            EventManager.RemoveListener<EventResolutionChanged>(HandleEventResolutionChanged);
            EventManager.RemoveListener<Game.Events.EventQualitySettings>(HandleEventQualitySettingsChanged);
        }

        /// <summary>
        /// Both game-mode callbacks are empty; entering or leaving a mode changes nothing here.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) { }
        public void OnGameModeExitStart(GameModeType exitingGameMode) { }

        /// <summary>
        /// A new resolution only re-snaps and reapplies outlines. The pipeline and renderer list
        /// are kept, since they depend on quality, not size.
        /// </summary>
        private void HandleEventResolutionChanged(EventResolutionChanged evt)
        {
            m_width = evt.m_newResolutionWidth;
            m_height = evt.m_newResolutionHeight;

            DetermineCurrentScreenResolution();
            ChangeOutlineFeatureResolution();
        }

        /// <summary>
        /// The active pipeline asset can differ per quality level, so the asset and its renderers
        /// are re-read before the outline settings for the unchanged resolution are reapplied to
        /// them.
        /// </summary>
        private void HandleEventQualitySettingsChanged(Game.Events.EventQualitySettings evt)
        {
            DetermineCurrentRenderPipeline();
            DetermineForwardRenderers();
            ChangeOutlineFeatureResolution();
        }

        private void DeterminePlatform()
        {
            platform = Application.platform;
        }

        private void DetermineCurrentRenderPipeline()
        {
            // Direct cast: the active pipeline is assumed to be a UniversalRenderPipelineAsset.
            currentRenderPipeline = (UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline;
        }

        private void DetermineForwardRenderers()
        {
            if (currentRenderPipeline)
            {
                // Reads the asset's non-public renderer data list by reflection. The returned
                // array is the asset's own, so outline changes below act on the live renderers.
                m_forwardRenderers = (ScriptableRendererData[])typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(currentRenderPipeline);
            }
        }

        private void DetermineCurrentScreenResolution()
        {
            bool resolutionChanged = false;
            // Looks for an exact width and height match. The first match in list order wins.
            foreach (ScreenResolution screenResolution in supportedScreenResolutions.screenResolutions)
            {
                if (m_width == screenResolution.width &&
                    m_height == screenResolution.height)
                {
                    currentScreenResolution = screenResolution;
                    resolutionChanged = true;
                    break;
                }
            }

            if (resolutionChanged)
            {
                Debug.Log(string.Format(
                    "resolution {0}x{1} is supported on this platform.",
                    m_width,
                    m_height));
            }
            else
            {
                Debug.Log(string.Format(
                    "resolution {0}x{1} is not supported on this platform...",
                    m_width,
                    m_height));

                // With no exact match, the nearest entry by summed width and height difference is
                // used instead.
                int index = DetermineClosestResolutionIndex(m_width, m_height);

                currentScreenResolution = GetScreenResolutions()[index];

                Debug.Log(string.Format(
                    "...switching to closest supported resolution {0}x{1}.",
                    currentScreenResolution.width,
                    currentScreenResolution.height));
            }
        }

        public int DetermineClosestResolutionIndex(int width, int height)
        {
            int closestIndex = 0;
            // A quarter of int.MaxValue keeps the sum of the two starting deltas from overflowing
            // in the comparison below.
            int closestWidthDelta = int.MaxValue / 4;
            int closestHeightDelta = int.MaxValue / 4;

            for (int i = 0; i < GetScreenResolutions().Count; ++i)
            {
                int widthDelta = System.Math.Abs(width - GetScreenResolutions()[i].width);
                int heightDelta = System.Math.Abs(height - GetScreenResolutions()[i].height);
                // The score is the sum of the width and height differences. Example: 1366x768
                // against [1280x720, 1920x1080] scores 86+48=134 and 554+312=866, so the result is
                // index 0. Because the test is strict, a tie keeps the earlier index.
                if ((heightDelta + widthDelta) < (closestHeightDelta + closestWidthDelta))
                {
                    closestIndex = i;
                    closestHeightDelta = heightDelta;
                    closestWidthDelta = widthDelta;
                }
            }

            return closestIndex;
        }

        private void ChangeOutlineFeatureResolution()
        {
            for (int i = 0; i < m_forwardRenderers.Length; ++i)
            {
                bool outlineFeatureFound = false;
                bool outlinePassFound = false;
                foreach (ScriptableRendererFeature rendererFeature in m_forwardRenderers[i].rendererFeatures)
                {
                    // Exact type test, so subclasses of OutlineFeature are not matched.
                    if (rendererFeature.GetType() == typeof(OutlineFeature))
                    {
                        outlineFeatureFound = true;
                        OutlineFeature outlineFeature = (OutlineFeature)rendererFeature;

                        for (int settingsPerResIndex = 0; settingsPerResIndex < outlineFeature.outlinePassSettingsPerResolution.Length; settingsPerResIndex++)
                        {
                            // Uses ScreenResolution.Equals, which compares width, height and
                            // aspect ratio rather than asset identity.
                            if (currentScreenResolution.Equals(outlineFeature.outlinePassSettingsPerResolution[settingsPerResIndex].screenResolution))
                            {
                                // The previously active settings are disabled before the new ones
                                // are enabled. The one field holds the last match across all
                                // renderers.
                                outlineFeature.DisableInstanceOutlinePassSettings(currentOutlinePassSettings);
                                currentOutlinePassSettings = outlineFeature.outlinePassSettingsPerResolution[settingsPerResIndex].outlinePassSettings;
                                outlineFeature.EnableInstanceOutlinePassSettings(currentOutlinePassSettings);

                                outlinePassFound = true;
                                break;
                            }
                        }
                    }
                }

                // Renderers without an outline feature log nothing. Those with one log whether a
                // per-resolution entry matched.
                if (outlineFeatureFound)
                {
                    if (outlinePassFound)
                    {
                        Debug.Log(string.Format(
                            "{0}: outline settings found for resolution {1}x{2}.",
                            m_forwardRenderers[i].name,
                            currentScreenResolution.width,
                            currentScreenResolution.height));
                    }
                    else
                    {
                        Debug.LogWarning(string.Format(
                            "{0}: no outline settings found for resolution {1}x{2}.",
                            m_forwardRenderers[i].name,
                            currentScreenResolution.width,
                            currentScreenResolution.height));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the asset's own list, not a copy.
        /// </summary>
        public List<ScreenResolution> GetScreenResolutions()
        {
            return supportedScreenResolutions.screenResolutions;
        }
    }
}
