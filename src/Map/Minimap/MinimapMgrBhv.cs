/*
 * Builds and runs the driving minimap. It lays out one list of MinimapRow objects per biome from
 * the map's scaffolds, moves a vehicle icon along the chosen nodes and links from MapMgrBhv
 * progress each frame, and runs scout pulses that reveal icons and spawn reveal effects. It also
 * opens and closes the panel through two timelines and handles mouse dragging, hovering and stick
 * navigation between icons. Init must run before anything else, and Reset tears everything down
 * and calls Init again. m_iconRows is indexed [biome][row] and m_yPos is the shared layout cursor.
 * m_targetContainerVerticalPosition is the scroll target that centering, controller navigation and
 * the close animation all read and write.
 */
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.Run;
using Assets.Code.UI;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using FMODUnity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.Map.Minimap
{
    /// <summary>
    /// Implements IGameModeEnterStart so that entering a game mode can switch the per-frame map
    /// tracking on or off through m_updating.
    /// </summary>
    public class MinimapMgrBhv : MonoBehaviour, IGameModeEnterStart
    {
        /// <summary>
        /// Input action name that toggles the minimap. It is registered in Init and removed in
        /// Clear and OnDestroy, so each Reset removes it and then adds it again.
        /// </summary>
        private const string INPUT_ACTION_MINIMAP = "Minimap";

        [SerializeField] private DataContextBhv m_DataContextBhv;
        /// <summary>
        /// Vertical distance between consecutive rows. AddBiome adds it to m_yPos once per shown
        /// row and also uses it for padding when sizing the content.
        /// </summary>
        [SerializeField] private float m_iconRowSpacer = 5.0f;
        [SerializeField] private float m_iconColumnSpacer = 10.0f;
        [SerializeField] private float m_iconOffsetRadius = 10.0f;
        [SerializeField] private Color m_chosenColor = Color.black;
        [SerializeField] private Color m_unchosenColor = Color.grey.AlphaCopy(0.5f);
        [SerializeField] private Color m_upcomingColor = Color.black.LightenCopy(0.25f);
        [SerializeField] private Color m_lowThreatColor = Color.yellow;
        [SerializeField] private Color m_chosenLinkColor = Color.yellow;
        [SerializeField] private float m_colorChangeTime = 1.0f;
        [SerializeField] private float m_fadeInTime = 0.5f;
        [SerializeField] private GameObject m_contentContainerObj;
        [SerializeField] private ScrollRect m_contentScrollRect;
        [SerializeField] private Vector3 m_centeringOffset = new Vector3(0, -200.0f, 0);
        [SerializeField] private float m_scaledAutoScrollSpeed = 1.0f;
        /// <summary>
        /// Does two jobs: it scales the per-frame Lerp fraction when scrolling toward a target, and
        /// in ControllerNavigation it is also the number of seconds after the last stick move
        /// during which that scrolling continues.
        /// </summary>
        [SerializeField] private float m_scaledScrollToTargetIconSpeed = 1.0f;
        /// <summary>
        /// Seconds without dragging, hovering or stick navigation before the view snaps back to the
        /// vehicle.
        /// </summary>
        [SerializeField] private float m_inactiveDurationBeforeAutoscroll = 2.0f;
        /// <summary>
        /// Minimum gap in seconds between the third and later moves while the stick is held;
        /// m_moveRepeatDelay below is the gap before the second move.
        /// </summary>
        [SerializeField] private float m_moveRepeatRate = 1.0f;
        [SerializeField] private float m_moveRepeatDelay = 0.3f;
        /// <summary>
        /// Extra offset passed to GetTargetCenter only when centering on the vehicle through
        /// CenterToVehicleCoroutine.
        /// </summary>
        [SerializeField] private float m_centerOffset = -125.0f;

        [SerializeField] private Transform m_biomePerimeterContainer;
        [SerializeField] private GameObject m_biomePerimeterPrefab;
        [SerializeField] private GameObject m_inkfirePrefab;

        /// <summary>
        /// Plays the open and close timelines. Its stopped event disables the canvas once a close
        /// has finished.
        /// </summary>
        [SerializeField] private PlayableDirector m_minimapDirector;
        [SerializeField] private PlayableAsset m_openTimeline;
        [SerializeField] private PlayableAsset m_closeTimeline;
        
        [Header("Wagon Icon Prefab")]
        [SerializeField] private GameObject m_wagonIcon;
        [Header("Wagon Icon Prefab")]
        [SerializeField] private float m_wagonMoveTime = 2.0f;

        [Header("Icon Prefabs")]
        [SerializeField] private GameObject m_pulsePrefab;
        [SerializeField] private GameObject m_revealEffectPrefab;
        [SerializeField] private MinimapIconData m_minimapIconData;

        [Header("Pulse Animations Params")]
        [SerializeField] private MinimapPulseAnimData m_pulseAnimData;

        /// <summary>
        /// Created only when no map generation override is active, so maps built with overrides
        /// have no inkfire object.
        /// </summary>
        private GameObject m_inkfireObj;
        private GameObject m_vehicleIconObj;
        private RectTransform m_vehicleIconRectTransform;
        private List<Transform> m_perimeterArtObjs = new List<Transform>();
        /// <summary>
        /// Outer index is the biome index and inner index is the position among that biome's rows
        /// shown on the minimap. Rows flagged NotShownOnMinimap get no entry.
        /// </summary>
        private List<List<MinimapRow>> m_iconRows = new List<List<MinimapRow>>();
        private GameObject m_minimapObj;
        private GameObject m_minimapOffsetObj;
        /// <summary>
        /// Set from the game mode; Update does nothing while it is false.
        /// </summary>
        private bool m_updating = true;

        private Map m_mapRef;
        private bool m_showing = false;
        /// <summary>
        /// Start and target of the vehicle icon's lerp. The target is also the reference point for
        /// finding the icon nearest the carriage.
        /// </summary>
        private Vector2 m_vehicleStartPos;
        private Vector2 m_vehicleTargetPos;
        private float m_vehicleMoveElapsedTime;

        /// <summary>
        /// Highest biome index appended so far. SetMapRef sets it to -1 so that the first AddBiome
        /// appends, and any later AddBiome with a lower index prepends.
        /// </summary>
        private int m_lastShownBiomeIndex;

        /// <summary>
        /// Y coordinate where the next row is placed. It grows by m_iconRowSpacer per shown row and
        /// ends equal to the total layout height.
        /// </summary>
        private float m_yPos;

        private Vector3 m_minimapStartPosition;
        private Vector3 m_minimapTargetPosition;
        /// <summary>
        /// Local position of the content container taken with the scroll at the bottom. ShowMinimap
        /// and UpdatePulses compute their container targets relative to it.
        /// </summary>
        private Vector3 m_contentStartPos = Vector2.zero;

        /// <summary>
        /// When true, UpdatePulses keeps the container following the leading scout pulse. Any user
        /// input or recentering clears it.
        /// </summary>
        private bool m_isAutoScrollEnabled = false;
        private bool m_userDragging;
        private bool m_userHovering;

        /// <summary>
        /// False until the first stick input. That first input only selects the icon near the
        /// vehicle and does not move.
        /// </summary>
        private bool m_coachSelected;
        private MinimapIcon m_currentlySelectedIcon;
        private TooltipUiBhv m_currentlySelectedTooltip;
        /// <summary>
        /// Normalized vertical scroll value the view moves toward. It is shared by centering,
        /// controller moves, cancelling navigation and the close animation callback.
        /// </summary>
        private float m_targetContainerVerticalPosition = 0.0f;

        /// <summary>
        /// Number of moves made in the current held direction. It picks between immediate, delay
        /// and repeat timing.
        /// </summary>
        private int m_consecutiveMoveCount;
        private float m_lastMoveTime;
        private float m_lastLerpTime;
        private bool m_controllerNavigating = false;

        private Canvas m_minimapCanvas;

        private List<NodeType> m_revealedNodeTypes = new List<NodeType>();
        /// <summary>
        /// Reveal effect instances created during pulses. They are destroyed when all pulses finish
        /// or on Clear.
        /// </summary>
        private List<GameObject> m_revealFxs = new List<GameObject>();

        /// <summary>
        /// Scout pulses in progress. UpdatePulses advances them and drops each one once it reports
        /// finished.
        /// </summary>
        private List<MinimapPulse> m_pulses = new List<MinimapPulse>();


        /// <summary>
        /// Handle for the running inactivity timer, kept so that a restart can stop the previous
        /// one.
        /// </summary>
        private Coroutine _inactivityTimerCoroutine;
        private WaitForSeconds _inactivityWaitTimeHandler;
        /// <summary>
        /// Handle for the running centering coroutine, so that a new centering or a user drag can
        /// stop it.
        /// </summary>
        private Coroutine _centerToVehicleCoroutineID;

        private ScrollDirection m_currentScrollDirection = ScrollDirection.None;
        private ScrollDirection m_lastMoveDirection = ScrollDirection.None;
        private Vector2 m_scrollMoveVector;

        /// <summary>
        /// Last progress applied to the chosen path, so rows are only re-marked when the carriage's
        /// node or link changes.
        /// </summary>
        private ProgressInfo _currentProgress;

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Only the DRIVING mode keeps updating; the isLoad flag has no effect here.
            m_updating = enteringGameMode == GameModeType.DRIVING;
        }

        public bool IsShowing
        {
            get { return m_showing; }
        }

        public Color GetChosenColor()
        {
            return m_chosenColor;
        }

        public Color GetUnchosenColor()
        {
            return m_unchosenColor;
        }

        public Color GetUpcomingColor()
        {
            return m_upcomingColor;
        }

        public Color GetLowThreatColor()
        {
            return m_lowThreatColor;
        }

        public Color GetChosenLinkColor()
        {
            return m_chosenLinkColor;
        }

        public float GetColorChangeTime()
        {
            return m_colorChangeTime;
        }

        public float GetFadeInTime()
        {
            return m_fadeInTime;
        }

        public float GetColumnSpace()
        {
            return m_iconColumnSpacer;
        }

        public float GetRowSpace()
        {
            return m_iconRowSpacer;
        }

        public float GetIconOffsetRadius()
        {
            return m_iconOffsetRadius;
        }

        public bool IsControllerNavigating()
        {
            return m_controllerNavigating;
        }

        /// <summary>
        /// Optional and end biomes show no row graph. SetCurrentBiome shows a background sprite and
        /// label for them instead.
        /// </summary>
        private static bool GetBiomeHasVisibleMinimapGraph(BiomeType biomeType)
        {
            return biomeType.m_SubType != BiomeSubType.OPTIONAL &&
                   biomeType.m_SubType != BiomeSubType.END;
        }
        
        /// <summary>
        /// Reveal effects are also suppressed in the start biome, on top of the biomes that have no
        /// graph.
        /// </summary>
        private static bool GetBiomeHasRevealVfx(BiomeType biomeType)
        {
            return GetBiomeHasVisibleMinimapGraph(biomeType) &&
                   biomeType.m_SubType != BiomeSubType.START;
        }

        /// <summary>
        /// Creates the hierarchy content container → MinimapOffset → MinimapContent. The vehicle
        /// icon, inkfire, pulses and reveal effects go under MinimapOffset, and node and link icons
        /// from the Create methods go under MinimapContent. The order matters: SetMapRef needs the
        /// vehicle icon and the scroll rect, and AddBiome creates icons through m_minimapIconData,
        /// so both must be ready first.
        /// </summary>
        public void Init(Map mapRef)
        {
            m_minimapOffsetObj = new GameObject("MinimapOffset");
            m_minimapOffsetObj.SetParent(m_contentContainerObj);

            m_minimapObj = new GameObject("MinimapContent");
            m_minimapObj.SetParent(m_minimapOffsetObj);

            // Replaces the serialized scroll rect with the one found on this object or its
            // parents, including inactive parents.
            m_contentScrollRect = m_contentContainerObj.GetComponentInParent<ScrollRect>(true);

            // Inkfire is spawned only on a normally generated map, meaning no map, biome,
            // first-node or simple-row override and no skipped valley.
            if (!Singleton<MapGenerationOverridesMgr>.Instance.HasMapOverride() &&
                !Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride() &&
                !Singleton<MapGenerationOverridesMgr>.Instance.HasFirstNodeOverride() &&
                !Singleton<MapGenerationOverridesMgr>.Instance.HasSimpleRowOverride() &&
                !Singleton<MapGenerationOverridesMgr>.Instance.SkipValleyBiome())
            {
                m_inkfireObj = Instantiate(m_inkfirePrefab);
                m_inkfireObj.SetParent(m_minimapOffsetObj);
            }

            m_vehicleIconObj = Instantiate(m_wagonIcon);
            m_vehicleIconObj.SetParent(m_minimapOffsetObj);
            m_vehicleIconRectTransform = m_vehicleIconObj.GetComponent<RectTransform>();

            // Icon data must be initialised before SetMapRef, because adding biomes instantiates
            // icons through it.
            m_minimapIconData.Init();
            SetMapRef(mapRef);
            
            InputSystemBhv.AddListener(INPUT_ACTION_MINIMAP, HandleInputToggleMinimap);
            AddEventListeners();

            // The canvas starts hidden. ShowMinimap enables it and OnAnimationStopped disables it
            // after the close timeline.
            m_minimapDirector.stopped += OnAnimationStopped;
            m_minimapCanvas = m_minimapDirector.gameObject.GetComponent<Canvas>();
            m_minimapCanvas.enabled = false;
        }

        /// <summary>
        /// Rebuilds the minimap for a new map. Old icons, objects and listeners are torn down only
        /// when a map was set. The stopped handler is unsubscribed before Init subscribes it again,
        /// so it is never attached twice. _lastBiomeIcon is cleared so that the new map's first row
        /// is not linked to an icon from the old one. The director is rewound to the start of the
        /// open timeline.
        /// </summary>
        public void Reset(Map mapRef)
        {
            if (m_mapRef != null)
            {
                // Clear nulls m_mapRef and removes the input listener, and the Init call below
                // adds the listener back.
                Clear();

                Destroy(m_minimapOffsetObj);
                Destroy(m_minimapObj);
                Destroy(m_vehicleIconObj);

                foreach (var artObj in m_perimeterArtObjs)
                {
                    Destroy(artObj.gameObject);
                }
                m_perimeterArtObjs.Clear();
                
                RemoveEventListeners();
            }
            
            m_minimapDirector.stopped -= OnAnimationStopped;
            m_mapRef = null;
            _lastBiomeIcon = null;
            m_showing = false;
            m_minimapDirector.Stop();
            m_minimapDirector.ResetPlayableDirectorToBeginning(m_openTimeline);
            Init(mapRef);
        }

        /// <summary>
        /// Fires after either timeline stops, but acts only when the panel is hidden, which means
        /// after a close. It also sets the scroll to the last target so the next open starts from
        /// there.
        /// </summary>
        private void OnAnimationStopped(PlayableDirector director)
        {
            if (!m_showing)
            {
                m_minimapCanvas.enabled = false;
                m_contentScrollRect.verticalNormalizedPosition = m_targetContainerVerticalPosition;
            }
        }

        public void AddEventListeners()
        {
            EventManager.AddListener<EventTriggerScout>(HandleEventTriggerScout);
            // Refreshes the biome label and background when language fallbacks change, so the
            // localized strings are looked up again.
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventTriggerScout>(HandleEventTriggerScout);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
        }

        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            SetCurrentBiome();
        }

        /// <summary>
        /// With always-revealed node types, the pulse uses a filter built from the event's chance
        /// and types. Otherwise the overload with a default filter is used.
        /// </summary>
        public void HandleEventTriggerScout(EventTriggerScout triggerScoutEvent)
        {
            if (triggerScoutEvent.m_AlwaysRevealedNodeTypes.Count > 0)
            {
                var filter = new MinimapRevealFilter(triggerScoutEvent.m_RevealChance, triggerScoutEvent.m_AlwaysRevealedNodeTypes, triggerScoutEvent.m_AlwaysRevealedRouteTypes);
                StartScoutPulse(triggerScoutEvent.m_NumberOfRows, filter);
            }
            else
            {
                StartScoutPulse(triggerScoutEvent.m_NumberOfRows);
            }
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // Moving to mouse and keyboard ends stick navigation, which hides the tooltip and
            // recenters on the vehicle.
            if (m_controllerNavigating && obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                CancelControllerNavigation();
            }
        }

        /// <summary>
        /// Produces an array of arrays, one per biome in m_iconRows, each holding that biome's
        /// rows' own JSON in order. For example, two biomes with 3 and 4 rows give
        /// [[r0,r1,r2],[r0,r1,r2,r3]].
        /// </summary>
        public JToken SaveToJson()
        {
            JArray minimapData = new JArray();

            int numBiomes = m_iconRows.Count;
            for (int i = 0; i < numBiomes; i++)
            {
                JArray biomeArray = new JArray();

                foreach (var minimapRow in m_iconRows[i])
                {
                    biomeArray.Add(minimapRow.SaveToJson());
                }
                minimapData.Add(biomeArray);
            }

            return minimapData;
        }

        /// <summary>
        /// Reset first rebuilds the rows from mapRef. Saved state is then restored only for biomes
        /// up to the current index that also exist in the data: with current biome 2 and four saved
        /// biomes, biomes 0 to 2 are restored. The inner loop runs over the rebuilt row count, so
        /// each saved biome needs at least that many entries.
        /// </summary>
        public void ReloadFromJson(Map mapRef, JToken minimapData)
        {
            if (minimapData != null)
            {
                Reset(mapRef);
                var numBiomes = Mathf.Min(m_mapRef.GetCurrentBiomeIndex() + 1, minimapData.Count());
                for (int i = 0; i < numBiomes; i++)
                {
                    List<MinimapRow> biomeRows = m_iconRows[i];
                    JToken biomeData = minimapData[i];

                    int numBiomeRows = biomeRows.Count;
                    for (int j = 0; j < numBiomeRows; j++)
                    {
                        biomeRows[j].ReloadFromJson(biomeData[j]);
                    }
                }
            }
            else
            {
                Debug.LogError("MinimapMgrBhv: Cant reload from json because minimapData is null");
            }
        }

        /// <summary>
        /// No bounds checks: an index outside the built biomes or rows throws.
        /// </summary>
        public MinimapRow GetMinimapRow(int biomeIndex, int rowIndex)
        {
            return m_iconRows[biomeIndex][rowIndex];
        }

        public MinimapRow GetCurrentMinimapRow()
        {
            int currBiome = m_mapRef.GetCurrentBiomeIndex();
            int currRow = m_mapRef.GetCurrentBiomeRowIndex();

            return GetMinimapRow(currBiome, currRow);
        }

        public MinimapLink GetCurrentChosenLink()
        {
            return GetCurrentMinimapRow().GetChosenLink();
        }

        /// <summary>
        /// Runs a pulse with the default filter and a row count of 1000.
        /// </summary>
        public void StartScoutPulse()
        {
            var filter = new MinimapRevealFilter();
            StartScoutPulse(1000, filter);
        }

        public void StartScoutPulse(int numberOfRows)
        {
            var filter = new MinimapRevealFilter();
            StartScoutPulse(numberOfRows, filter);
        }

        /// <summary>
        /// Does nothing unless the map is playable. The pulse starts at the carriage's current
        /// position.
        /// </summary>
        public void StartScoutPulse(int numberOfRows, IMinimapRevealFilter filter)
        {
            if (SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable())
            {
                StartScoutPulse(SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCarriagePos(), numberOfRows, filter);
            }
        }

        private void StartScoutPulse(Vector3 pos, int numberOfRows, IMinimapRevealFilter filter)
        {
            StartCoroutine(StartScoutPulseCoroutine(pos, numberOfRows, filter));
        }

        /// <summary>
        /// Waits until no story screen is up, then opens the minimap everywhere except the start
        /// biome. The profile option decides whether the view follows the pulse or recenters on the
        /// vehicle. The new pulse joins m_pulses, and the loop steps all pulses once per frame
        /// until none remain. After that the view recenters and the reveal effects are destroyed.
        /// </summary>
        private IEnumerator StartScoutPulseCoroutine(Vector3 pos, int numberOfRows, IMinimapRevealFilter filter)
        {
            while(SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStoryScreenActive)
            {
                yield return null;
            }
            
            if (RunBhv.ActiveBiome.m_SubType != BiomeSubType.START)
            {
                ShowMinimap();
            }
            
            var autoScroll = OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.SCROLL_MINIMAP_WITH_SCOUTING);
            m_isAutoScrollEnabled = autoScroll;
            if (!autoScroll)
            {
                CenterToVehicle();
            }

            var pulse = new MinimapPulse(pos, m_pulseAnimData, numberOfRows, m_pulsePrefab, m_minimapOffsetObj, filter);
            m_pulses.Add(pulse);

            while (UpdatePulses())
            {
                yield return null;
            }

            OnPulsesUpdateComplete();
        }

        /// <summary>
        /// Does nothing in biomes without reveal effects. The effect is placed in MinimapOffset
        /// local space, and its sound plays only while the panel is showing and an event is set.
        /// </summary>
        private void CreateRevealFx(Vector2 position, EventReference sfxEventRef)
        {
            if (!GetBiomeHasRevealVfx(RunBhv.ActiveBiome))
            {
                return;
            }

            var revealFx = Instantiate(m_revealEffectPrefab);
            revealFx.transform.SetParent(m_minimapOffsetObj.transform, false);
            revealFx.transform.localPosition = position;

            m_revealFxs.Add(revealFx);

            if (m_showing && !sfxEventRef.IsNull)
            {
                AudioMgr.Instance.Play(sfxEventRef);
            }
        }

        /// <summary>
        /// Runs when the last pulse ends: recenters on the vehicle and destroys all reveal effects.
        /// </summary>
        private void OnPulsesUpdateComplete()
        {
            OnCenterMinimapBtn();
            ListUtils.ClearAndDestroy(m_revealFxs);
        }

        public void CreateRevealFx(MinimapIcon icon)
        {
            CreateRevealFx(icon.GetPosition().ToXY0(), AudioPathsBhv.MinimapNodeReveal);
        }

        public void CreateRevealFx(MinimapLink link)
        {
            CreateRevealFx(link.GetPosition().ToXY0(), AudioPathsBhv.MinimapRouteReveal);
        }

        public MinimapIcon GetMinimapIcon(int biomeIndex, int rowIndex, int nodeIndexInRow)
        {
            return GetMinimapRow(biomeIndex, rowIndex).GetMinimapIcons()[nodeIndexInRow];
        }

        /// <summary>
        /// Acts only when a different map is given. It resets the layout cursor and sets
        /// m_lastShownBiomeIndex to -1 so the biomes added next are appended. Biomes 0 up to the
        /// current one are added; Max0Copy turns a current index of -1 into 0, so at least biome 0
        /// is built. The editor preference adds every biome instead. The vehicle starts on the
        /// first node of the first row, which requires that row to exist. The content start
        /// position is captured with the scroll at the bottom.
        /// </summary>
        private void SetMapRef(Map mapRef)
        {
            if (m_mapRef != mapRef)
            {
                m_mapRef = mapRef;
                m_yPos = 0;
                m_lastShownBiomeIndex = -1;
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MINIMAP_SHOW_ALL_BIOMES))
                {
                    int numBiomes = m_mapRef.GetBiomeScaffolds().Count;
                    for (int i = 0; i < numBiomes; i++)
                    {
                        AddBiome(i);
                    }
                }
                else
                {
                    int lastIndex = m_mapRef.GetCurrentBiomeIndex().Max0Copy();
                    for (int i = 0; i <= lastIndex; i++)
                    {
                        AddBiome(i);
                    }
                }

                m_vehicleStartPos = m_iconRows[0][0].GetNodePosition(0);
                m_vehicleTargetPos = m_vehicleStartPos;
                m_vehicleIconObj.transform.localPosition = m_vehicleStartPos;

                m_contentScrollRect.verticalNormalizedPosition = 0.0f;
                m_contentStartPos = m_contentContainerObj.transform.localPosition;
            }
        }

        /// <summary>
        /// Clears pulses, rows, reveal effects and state. The offset, content and vehicle
        /// GameObjects are left for Reset to destroy. It also removes the toggle input listener,
        /// which Init has to add again.
        /// </summary>
        public void Clear()
        {
            foreach (var pulse in m_pulses)
            {
                pulse.Clear();
            }

            m_pulses.Clear();

            foreach (var biomeRows in m_iconRows)
            {
                foreach (var row in biomeRows)
                {
                    row.Clear();
                }
            }

            ListUtils.ClearAndDestroy(m_revealFxs);

            m_iconRows.Clear();

            m_showing = false;

            m_mapRef = null;
            
            InputSystemBhv.RemoveListener(INPUT_ACTION_MINIMAP, HandleInputToggleMinimap);
        }

        private void OnDestroy()
        {
            InputSystemBhv.RemoveListener(INPUT_ACTION_MINIMAP, HandleInputToggleMinimap);
        }

        /// <summary>
        /// Toggles only on a performed action while driving. It is ignored while a timeline is
        /// playing, so the panel cannot be toggled mid-animation, and while the character sheet is
        /// open.
        /// </summary>
        private void HandleInputToggleMinimap(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed && GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                if (m_minimapDirector.state == PlayState.Playing || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
                {
                    return;
                }

                SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleMinimap();
            }
        }

        /// <summary>
        /// The first call only selects the vehicle's icon. After that, each direction moves to the
        /// matching neighbour link, and a move with no neighbour keeps the same icon but still
        /// hides and reshows its tooltip. Moving up first sets the target's previous-row link to
        /// the current icon, and moving down sets the target's next-row link to it. Any move turns
        /// off autoscroll and marks stick navigation active.
        /// </summary>
        private void MoveToDirection(ScrollDirection direction)
        {
            if (!m_coachSelected)
            {
                MoveToAndSelectCoach();
                m_controllerNavigating = true;
                return;
            }

            if (m_currentlySelectedIcon == null)
            {
                Debug.LogError("No selected icon");
                return;
            }

            var currLink = m_currentlySelectedIcon;

            switch (direction)
            {
                case ScrollDirection.Up:
                    if (m_currentlySelectedIcon.NextRowIcon != null)
                    {
                        m_currentlySelectedIcon.NextRowIcon.SetPrevRowLink(m_currentlySelectedIcon);
                        currLink = m_currentlySelectedIcon.NextRowIcon;
                    }

                    break;
                case ScrollDirection.Down:
                    if (m_currentlySelectedIcon.PrevRowIcon != null)
                    {
                        m_currentlySelectedIcon.PrevRowIcon.SetNextRowLink(m_currentlySelectedIcon);
                        currLink = m_currentlySelectedIcon.PrevRowIcon;
                    }

                    break;
                case ScrollDirection.Left:
                    if (m_currentlySelectedIcon.PrevColIcon != null)
                    {
                        currLink = m_currentlySelectedIcon.PrevColIcon;
                    }

                    break;
                case ScrollDirection.Right:
                    if (m_currentlySelectedIcon.NextColIcon != null)
                    {
                        currLink = m_currentlySelectedIcon.NextColIcon;
                    }

                    break;
                default:
                    return;
            }

            m_currentlySelectedIcon.HideTooltip();

            m_currentlySelectedIcon = currLink;
            m_currentlySelectedIcon.ShowTooltip();
            m_currentlySelectedTooltip = m_currentlySelectedIcon.GetTooltip();
            m_controllerNavigating = true;
            m_isAutoScrollEnabled = false;
        }

        /// <summary>
        /// Snaps the scroll to the vehicle and shows the tooltip of the icon chosen in ShowMinimap.
        /// It then starts the inactivity timer through OnUserDraggingComplete.
        /// m_currentlySelectedTooltip stays unset until the first real move.
        /// </summary>
        private void MoveToAndSelectCoach()
        {
            m_targetContainerVerticalPosition = m_contentScrollRect.GetTargetCenter(m_vehicleIconRectTransform);
            m_contentScrollRect.verticalNormalizedPosition = m_targetContainerVerticalPosition;
            m_currentlySelectedIcon.ShowTooltip();
            m_coachSelected = true;
            m_isAutoScrollEnabled = false;
            OnUserDraggingComplete();
        }

        /// <summary>
        /// The WaitForSeconds is created once and reused, so the duration is read on the first call
        /// only. Starting again stops any running timer, so only the latest one counts.
        /// </summary>
        private void StartInactivityTimer()
        {
            if (_inactivityWaitTimeHandler == null)
            {
                _inactivityWaitTimeHandler = new WaitForSeconds(m_inactiveDurationBeforeAutoscroll);
            }

            if (_inactivityTimerCoroutine != null)
            {
                StopCoroutine(_inactivityTimerCoroutine);
            }

            _inactivityTimerCoroutine = StartCoroutine(InactivityTimerCoroutine());
        }

        /// <summary>
        /// Activity is checked both before and after the wait. Dragging, hovering or stick
        /// navigation at either point cancels it, so recentering needs a full quiet period.
        /// </summary>
        private IEnumerator InactivityTimerCoroutine()
        {
            if (m_userDragging || m_userHovering || m_controllerNavigating)
            {
                yield break;
            }

            yield return _inactivityWaitTimeHandler;

            if (m_userDragging || m_userHovering || m_controllerNavigating)
            {
                yield break;
            }

            OnInactivityTimerComplete();
        }

        /// <summary>
        /// Goes back to the icon nearest the vehicle, hides any open tooltip and recenters, so the
        /// next stick input starts again by selecting the vehicle.
        /// </summary>
        private void OnInactivityTimerComplete()
        {
            m_currentlySelectedIcon = GetIconClosestToCarriagePosition();
            if (m_currentlySelectedTooltip != null)
            {
                m_currentlySelectedTooltip.IsVisible = false;
            }

            m_currentlySelectedTooltip = null;
            m_coachSelected = false;
            OnCenterMinimapBtn();
        }

        /// <summary>
        /// The chosen path and the vehicle position update every frame even while hidden, so they
        /// are current when the panel opens. Icon animation and stick navigation run only while the
        /// panel is showing.
        /// </summary>
        private void Update()
        {
            if (m_mapRef == null)
            {
                return;
            }

            if (!m_updating)
            {
                return;
            }

            if (!SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable())
            {
                return;
            }

            var progressInfo = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgress();
            UpdateChosenPath(progressInfo);
            UpdateVehicleIcon(true, progressInfo);

            if (!m_showing)
            {
                return;
            }

            UpdateIcons();
            ControllerNavigation();
        }

        /// <summary>
        /// Stops any running centering first so two coroutines never write the scroll position at
        /// once.
        /// </summary>
        private void CenterToVehicle()
        {
            if (_centerToVehicleCoroutineID != null)
            {
                StopCoroutine(_centerToVehicleCoroutineID);
            }
            
            _centerToVehicleCoroutineID = StartCoroutine(CenterToVehicleCoroutine());
        }

        /// <summary>
        /// Each frame covers the fraction deltaTime × speed of the remaining distance. At speed 1
        /// and 60 fps that is about 1.7% per frame, and Lerp clamps the fraction at 1. Because the
        /// loop re-reads the shared target field every frame, a later write to it redirects the
        /// scroll. Once within 0.001 it snaps to the target.
        /// </summary>
        private IEnumerator CenterToVehicleCoroutine()
        {
            var curPosition = m_contentScrollRect.verticalNormalizedPosition;
            m_targetContainerVerticalPosition = m_contentScrollRect.GetTargetCenter(m_vehicleIconRectTransform, m_centerOffset);
            
            while (Mathf.Abs(m_targetContainerVerticalPosition - curPosition) > 0.001f)
            {
                curPosition = Mathf.Lerp(curPosition, m_targetContainerVerticalPosition, Time.deltaTime * m_scaledScrollToTargetIconSpeed);
                m_contentScrollRect.verticalNormalizedPosition = curPosition;
                yield return null;
            }

            m_contentScrollRect.verticalNormalizedPosition = m_targetContainerVerticalPosition;
        }

        private void UpdateIcons()
        {
            foreach (var biomeRows in m_iconRows)
            {
                foreach (var row in biomeRows)
                {
                    row.Update(Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Reads both stick axes and ignores input with a squared length of 0.5 or less, which is a
        /// length below about 0.707. The larger axis picks the direction, ties go vertical, and
        /// that axis's absolute value is the strength. Time is unscaled, so navigation timing
        /// ignores timeScale.
        /// </summary>
        private void ControllerNavigation()
        {
            if (!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsMinimapActive || SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
            {
                return;
            }

            var moveTime = Time.unscaledTime;
            m_scrollMoveVector.x = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("MiniMapScrollHorizontal");
            m_scrollMoveVector.y = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("MiniMapScrollVertical");

            m_currentScrollDirection = ScrollDirection.None;
            var scrollInputStrength = 0f;

            if (m_scrollMoveVector.sqrMagnitude > 0.5f)
            {
                if (Mathf.Abs(m_scrollMoveVector.x) > Mathf.Abs(m_scrollMoveVector.y))
                {
                    if (m_scrollMoveVector.x > 0)
                    {
                        m_currentScrollDirection = ScrollDirection.Right;
                        scrollInputStrength = m_scrollMoveVector.x;
                    }
                    else
                    {
                        m_currentScrollDirection = ScrollDirection.Left;
                        scrollInputStrength = -m_scrollMoveVector.x;
                    }
                }
                else
                {
                    if (m_scrollMoveVector.y > 0)
                    {
                        m_currentScrollDirection = ScrollDirection.Up;
                        scrollInputStrength = m_scrollMoveVector.y;
                    }
                    else
                    {
                        m_currentScrollDirection = ScrollDirection.Down;
                        scrollInputStrength = -m_scrollMoveVector.y;
                    }
                }
            }

            if (m_currentScrollDirection != ScrollDirection.None)
            {
                // Changing direction, or releasing the stick, which records None as the last
                // direction, resets the count, so the next press moves at once.
                if (m_currentScrollDirection != m_lastMoveDirection)
                {
                    m_consecutiveMoveCount = 0;
                }

                var canMove = true;

                // Hold to move logic
                if (m_consecutiveMoveCount == 0)
                {
                    canMove = true;
                }
                else if (m_consecutiveMoveCount > 1)
                {
                    // Weaker input waits longer. With repeat rate 1.0 and strength 0.8, each
                    // further move needs more than 1.2 s since the previous one.
                    canMove = moveTime > m_lastMoveTime + m_moveRepeatRate + (1 - scrollInputStrength);
                }
                else
                {
                    // Second move of a hold: with delay 0.3 and strength 0.8 it needs more than
                    // 0.5 s after the first move.
                    canMove = moveTime > m_lastMoveTime + m_moveRepeatDelay + (1 - scrollInputStrength);
                }

                if (canMove)
                {
                    MoveToDirection(m_currentScrollDirection);
                    m_lastMoveTime = moveTime;
                    m_consecutiveMoveCount++;
                    
                    if (m_currentlySelectedTooltip != null)
                    {
                        // The new scroll target centers the newly selected icon's tooltip.
                        m_targetContainerVerticalPosition = m_contentScrollRect.GetTargetCenter(m_currentlySelectedTooltip.GetTransform());
                    }
                }
            }

            m_lastMoveDirection = m_currentScrollDirection;

            // Scrolling toward the target runs only for m_scaledScrollToTargetIconSpeed seconds
            // after the last move. Outside that window the user's own scrolling is left alone.
            if (moveTime < m_lastMoveTime + m_scaledScrollToTargetIconSpeed)
            {
                m_contentScrollRect.verticalNormalizedPosition =
                    Mathf.Lerp(m_contentScrollRect.verticalNormalizedPosition,
                        m_targetContainerVerticalPosition, Time.deltaTime *
                        m_scaledScrollToTargetIconSpeed);
            }
            
            if (m_currentlySelectedTooltip != null)
            {
                // Repositions the tooltip every frame so it follows the scrolling content.
                m_currentlySelectedTooltip.UpdateDisplayPosition();
            }
        }

        public void OnMinimapCloseBtn()
        {
            HideMinimap();
        }

        /// <summary>
        /// A drag stops any centering and autoscroll. The inactivity timer starts again only when
        /// the drag ends.
        /// </summary>
        public void OnUserDragging()
        {
            if (_centerToVehicleCoroutineID != null)
            {
                StopCoroutine(_centerToVehicleCoroutineID);
            }
            
            m_isAutoScrollEnabled = false;
            m_userDragging = true;
        }

        public void OnUserDraggingComplete()
        {
            m_userDragging = false;
            StartInactivityTimer();
        }

        /// <summary>
        /// Marks the user as dragging but starts no timer. The timer starts on drag completion or
        /// pointer exit.
        /// </summary>
        public void OnUserScroll()
        {
            m_userDragging = true;
        }

        public void OnPointerEnter()
        {
            m_userHovering = true;
        }

        public void OnPointerExit()
        {
            m_userHovering = false;
            StartInactivityTimer();
        }

        /// <summary>
        /// None is the value recorded when the stick is idle or inside the dead zone.
        /// </summary>
        private enum ScrollDirection
        {
            Up,
            Down,
            Left,
            Right,
            None,
        }

        /// <summary>
        /// Turns off autoscroll and clears the dragging flag, then centers on the vehicle.
        /// </summary>
        public void OnCenterMinimapBtn()
        {
            m_isAutoScrollEnabled = false;
            m_userDragging = false;
            CenterToVehicle();
        }

        /// <summary>
        /// Returns early while a game mode is loading, while the game is paused at timeScale 0,
        /// when the director is inactive, when the panel is already showing, or when the biome
        /// title, character sheet or boss select is up. It also returns early while driving on an
        /// inkfire tile in the valley.
        /// </summary>
        public void ShowMinimap()
        {
            if (GameModeMgr.IsLoadingGameMode || 
                Time.timeScale == 0.0f ||
                !m_minimapDirector.gameObject.activeInHierarchy)
            {
                return;
            }

            var isValleyAndTouchingInkfire = AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile;

            if (IsShowing || 
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBiomeTitleDisplaying || 
                isValleyAndTouchingInkfire || 
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen ||
                SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBossSelectActive
            )
            {
                return;
            }
            SingletonMonoBehaviour<ScreenStackBhv>.Instance.AddScreenToOrder(ScreenStackBhv.ScreenOrderType.DRIVING_MINIMAP);

            SingletonMonoBehaviour<GameUIBhv>.Instance.OnMinimapOpen();

            m_minimapCanvas.enabled = true;
            SingletonMonoBehaviour<CommonUiBhv>.Instance.CheckMinimapCanvasSorting();
            SingletonMonoBehaviour<GameUIBhv>.Instance.HighlightMinimapButton(true);

            var progressInfo = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgress();
            // Snaps the vehicle icon straight to its target, with no lerp, so it is in place when
            // the panel appears.
            UpdateVehicleIcon(false, progressInfo);

            m_currentlySelectedIcon = GetIconClosestToCarriagePosition();

            m_minimapStartPosition = m_contentContainerObj.transform.localPosition;
            // The container's y becomes the start y minus the vehicle's y, plus the centering
            // offset. With start y 0, vehicle y 300 and offset -200, the result is -500. The
            // assignment below reduces to that target.
            m_minimapTargetPosition = new Vector3(m_contentStartPos.x, m_contentStartPos.y - m_vehicleTargetPos.y, m_contentStartPos.z) + m_centeringOffset;
            m_contentContainerObj.transform.localPosition = m_minimapStartPosition + (m_minimapTargetPosition - m_minimapStartPosition);
            m_targetContainerVerticalPosition = m_contentScrollRect.GetTargetCenter(m_vehicleIconRectTransform);
            m_contentScrollRect.verticalNormalizedPosition = m_targetContainerVerticalPosition;
            // m_showing is set before the open timeline plays, so when that timeline stops,
            // OnAnimationStopped leaves the canvas enabled.
            m_showing = true;
            m_minimapDirector.Play(m_openTimeline);
            AudioMgr.Instance.Play(AudioPathsBhv.MinimapShow);
        }

        /// <summary>
        /// Returns true only when a close actually starts. The canvas stays enabled until the close
        /// timeline stops and OnAnimationStopped disables it.
        /// </summary>
        public bool HideMinimap()
        {
            if (m_minimapDirector.gameObject.activeInHierarchy)
            {
                if (!IsShowing)
                {
                    return false;
                }

                if (IsControllerNavigating())
                {
                    CancelControllerNavigation();
                }

                SingletonMonoBehaviour<ScreenStackBhv>.Instance.RemoveScreenFromOrder(ScreenStackBhv.ScreenOrderType.DRIVING_MINIMAP);
                
                SingletonMonoBehaviour<GameUIBhv>.Instance.OnMinimapClose();
                SingletonMonoBehaviour<GameUIBhv>.Instance.HighlightMinimapButton(false);
                m_userHovering = false;
                m_showing = false;
                m_minimapDirector.Play(m_closeTimeline);
                AudioMgr.Instance.Play(AudioPathsBhv.MinimapHide);

                // Disables every tooltip component under the minimap so none stays active while
                // the panel is closed.
                var tooltips = m_minimapDirector.GetComponentsInChildren<TooltipUiBhv>();

                foreach (var tooltip in tooltips)
                {
                    tooltip.enabled = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the panel to be showing. It hides the current tooltip, selects the icon nearest
        /// the vehicle and starts centering. StartCoroutine runs the centering coroutine until its
        /// first yield, and that coroutine sets the target to the vehicle. The next assignment then
        /// overwrites the shared target with the selected icon's tooltip, so the scroll ends up
        /// there.
        /// </summary>
        public bool CancelControllerNavigation()
        {
            if (m_minimapDirector.gameObject.activeInHierarchy)
            {
                if (!IsShowing)
                {
                    return false;
                }

                m_currentlySelectedIcon.HideTooltip();
                m_currentlySelectedIcon = GetIconClosestToCarriagePosition();
                m_currentlySelectedTooltip = null;
                m_coachSelected = false;
                m_controllerNavigating = false;
                CenterToVehicle();
                m_targetContainerVerticalPosition =
                    m_contentScrollRect.GetTargetCenter(m_currentlySelectedIcon.GetTooltip().GetTransform());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Forces the minimap canvas to a given sorting order until ResetMinimapCanvasSorting
        /// clears the override.
        /// </summary>
        public void OverrideMinimapCanvasSorting(int sortingOrder)
        {
            var canvas = m_minimapDirector.GetComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = sortingOrder;
        }

        public void ResetMinimapCanvasSorting()
        {
            var canvas = m_minimapDirector.GetComponent<Canvas>();
            canvas.overrideSorting = false;
        }

        /// <summary>
        /// Advances every pulse, then removes and clears each finished one. With autoscroll on, the
        /// container follows the first pulse: its y becomes the start y minus the pulse y, plus
        /// 150, so a pulse at 400 with start y 0 gives -250. Returns whether any pulse remains,
        /// which keeps the pulse coroutine looping.
        /// </summary>
        private bool UpdatePulses()
        {
            foreach (var pulse in m_pulses)
            {
                pulse.Update(Time.deltaTime);
            }

            m_pulses.RemoveAll(pulse =>
            {
                if (pulse.HasFinished())
                {
                    pulse.Clear();
                    return true;
                }
                return false;
            });

            var hasPulses = m_pulses.Count > 0;

            if (hasPulses && m_isAutoScrollEnabled)
            {
                m_minimapStartPosition = m_contentContainerObj.transform.localPosition;
                m_minimapTargetPosition = new Vector3(m_contentStartPos.x, m_contentStartPos.y - m_pulses[0].GetPulsePos() + 150f, m_contentStartPos.z);
                m_contentContainerObj.transform.localPosition = m_minimapStartPosition + (m_minimapTargetPosition - m_minimapStartPosition);
            }

            return hasPulses;
        }

        /// <summary>
        /// Searches only the last entry of m_iconRows, which is the highest appended biome because
        /// prepended biomes are inserted before it. Distance is measured to the vehicle's target
        /// position rather than its drawn lerp position. Returns null if that biome has no icons.
        /// </summary>
        private MinimapIcon GetIconClosestToCarriagePosition()
        {
            MinimapIcon closest = null;
            var minSqrDistance = float.MaxValue;

            foreach (var icon in m_iconRows.Last().SelectMany(x => x.GetMinimapIcons()))
            {
                var distance = m_vehicleTargetPos - icon.GetPosition();
                var sqrDistance = distance.sqrMagnitude;

                if (sqrDistance < minSqrDistance)
                {
                    closest = icon;
                    minSqrDistance = sqrDistance;
                }
            }

            return closest;
        }

        /// <summary>
        /// At a node, returns that node's position. Between rows, returns a point on the link given
        /// by the index, placed by the row-to-row ratio.
        /// </summary>
        public Vector2 ToMinimapPosition(ProgressInfo info)
        {
            var minimapRowInfo = m_iconRows[info.GetBiomeIndex()][info.GetRowIndex()];
            Vector2 pos;

            if (info.IsAtNode())
            {
                pos = minimapRowInfo.GetNodePosition(info.GetIndex());
            }
            else
            {
                pos = minimapRowInfo.GetPositionOnLink(info.GetIndex(), info.GetMinimapRatioBetweenRows());
            }

            return pos;
        }

        /// <summary>
        /// The ratio along a link is left out, so moving along the same link never counts as a
        /// change.
        /// </summary>
        private bool AreProgressInfosEqual(ProgressInfo first, ProgressInfo second)
        {
            var areEqual = first.GetBiomeIndex() == second.GetBiomeIndex() &&
                   first.GetRowIndex() == second.GetRowIndex() &&
                   first.GetIndex() == second.GetIndex() &&
                   first.IsAtNode() == second.IsAtNode();

            return areEqual;
        }

        /// <summary>
        /// Runs only when the carriage reaches a different node or link, and marks it chosen in its
        /// row.
        /// </summary>
        private void UpdateChosenPath(ProgressInfo progressInfo)
        {
            if (AreProgressInfosEqual(_currentProgress, progressInfo))
            {
                return;
            }


            _currentProgress = progressInfo;
            var minimapRowInfo = m_iconRows[progressInfo.GetBiomeIndex()][progressInfo.GetRowIndex()];

            if (progressInfo.IsAtNode())
            {
                minimapRowInfo.SetNodeAsChosen(progressInfo.GetIndex());
            }
            else
            {
                minimapRowInfo.SetLinkAsChosen(progressInfo.GetIndex());
            }
        }

        /// <summary>
        /// Does nothing if the map is not playable. A new target restarts the lerp from the icon's
        /// drawn position. The elapsed seconds are the Lerp fraction, which Lerp clamps to 1, so
        /// the icon arrives one second after the target changes. With doLerp false it jumps
        /// straight to the target.
        /// </summary>
        private void UpdateVehicleIcon(bool doLerp, ProgressInfo progressInfo)
        {
            if (SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable())
            {
                var newTargetPos = ToMinimapPosition(progressInfo);

                if (m_vehicleTargetPos != newTargetPos)
                {
                    m_vehicleStartPos = m_vehicleIconObj.transform.localPosition.ToXY();
                    m_vehicleMoveElapsedTime = 0;
                    m_vehicleTargetPos = newTargetPos;
                }

                if (doLerp)
                {
                    m_vehicleMoveElapsedTime += Time.deltaTime;
                    m_vehicleIconObj.transform.localPosition = Vector3.Lerp(m_vehicleStartPos, m_vehicleTargetPos, m_vehicleMoveElapsedTime);
                }
                else
                {
                    m_vehicleIconObj.transform.localPosition = m_vehicleTargetPos;
                }
            }
        }

        /// <summary>
        /// UNKNOWN gets the generic unknown icon. Every other type gets its own icon. All of them
        /// are parented under MinimapContent.
        /// </summary>
        public GameObject CreateNodeIcon(NodeType type)
        {
            GameObject icon = null;

            if (type == NodeType.UNKNOWN)
            {
                icon = CreateUnknownNodeIcon();
            }
            else
            {
                icon = m_minimapIconData.CreateIcon(type, m_minimapObj.transform);
            }

            return icon;
        }

        public GameObject CreateUnknownNodeIcon()
        {
            return m_minimapIconData.CreateUnknownIcon(m_minimapObj.transform);
        }

        public GameObject CreateUnknownRouteTypeIcon()
        {
            return m_minimapIconData.CreateUnknownRouteTypeIcon(m_minimapObj.transform);
        }

        public GameObject CreateLink()
        {
            return m_minimapIconData.CreateLink(m_minimapObj.transform);
        }

        public GameObject CreateUnchosenLink()
        {
            return m_minimapIconData.CreateUnknownLink(m_minimapObj.transform);
        }

        public GameObject CreateRouteTypeIcon(RouteType routeType)
        {
            return m_minimapIconData.CreateRouteTypeIcon(m_minimapObj.transform, routeType);
        }

        public Image GetRouteTypeImage(RouteType routeType)
        {
            return m_minimapIconData.GetRouteTypeImage(routeType);
        }

        public GameObject CreateCandleIcon()
        {
            return m_minimapIconData.CreateCandleIcon(m_minimapObj.transform);
        }

        public GameObject CreateDoomIcon()
        {
            return m_minimapIconData.CreateDoomIcon(m_minimapObj.transform);
        }

        /// <summary>
        /// Indices beyond the map's biome count are ignored. An index below the last shown biome is
        /// prepended: the new rows start at the y of the first node of the biome currently at that
        /// index, they are inserted there, and all later biomes are shifted up afterwards.
        /// Otherwise rows are appended at the current m_yPos. Along the way the method links rows,
        /// reveals the first row and goal node types, sizes the perimeter art, and resizes and
        /// recenters the content.
        /// </summary>
        public void AddBiome(int biomeIndex)
        {
            IReadOnlyList<BiomeScaffold> biomeScaffolds = m_mapRef.GetBiomeScaffolds();

            if (biomeIndex < biomeScaffolds.Count)
            {
                var prepend = biomeIndex < m_lastShownBiomeIndex;

                if (!prepend)
                {
                    m_lastShownBiomeIndex = biomeIndex;
                }

                var biomeScaffold = biomeScaffolds[biomeIndex];
                MinimapRow previousRow = null;
                var newBiomeRows = new List<MinimapRow>();
                float beforeNodeYPosition;
                
                if (prepend)
                {
                    // Read before the insert, so this is the y of the biome that is about to be
                    // pushed up.
                    beforeNodeYPosition = m_iconRows[biomeIndex].First().GetNodePosition(0).y;
                    m_yPos = beforeNodeYPosition;
                    m_iconRows.Insert(biomeIndex, newBiomeRows);
                }
                else
                {
                    beforeNodeYPosition = m_yPos;
                    m_iconRows.Add(newBiomeRows);
                }
                
                // Create icons for biome rows
                IReadOnlyList<BiomeRowScaffold> rowScaffolds = biomeScaffold.GetRowScaffolds();
                
                for (int i = 0; i < rowScaffolds.Count; i++)
                {
                    var rowScaffold = rowScaffolds[i];
                    bool notShownOnMinimap = rowScaffold.NotShownOnMinimap();

                    if (!notShownOnMinimap)
                    {
                        var row = new MinimapRow(this, rowScaffold, m_yPos, biomeScaffold.GetBiomeType());
                        newBiomeRows.Add(row);

                        // The biome's first scaffold row, if shown, is linked both ways to the
                        // first icon of the previously laid-out row, which joins consecutive
                        // biomes for up and down navigation.
                        if (i == 0 && _lastBiomeIcon != null)
                        {
                            foreach (var minimapIcon in row.GetMinimapIcons())
                            {
                                minimapIcon.SetPrevRowLink(_lastBiomeIcon);
                                _lastBiomeIcon.SetNextRowLink(minimapIcon);
                            }
                        }
                        
                        if (previousRow != null)
                        {
                            previousRow.LinkTo(row);
                        }
                        else
                        {
                            if (m_currentlySelectedIcon == null)
                            {
                                // The first shown row of a biome seeds the stick selection when
                                // nothing is selected yet.
                                m_currentlySelectedIcon = row.GetMinimapIcons().FirstOrDefault();
                            }
                        }

                        m_yPos += m_iconRowSpacer;
                        previousRow = row;
                        // The first icon of each row becomes the link target for the next biome's
                        // first row.
                        _lastBiomeIcon = row.GetMinimapIcons()[0];
                    }
                }

                // First row of the biome is always visible
                foreach (var icon in newBiomeRows.First().GetMinimapIcons())
                {
                    // Throws if the biome has no row shown on the minimap.
                    icon.Reveal(MinimapIcon.RevealMode.IMMEDIATE_NO_ANIM);
                }

                IReadOnlyList<NodeType> affectedNodeTypes = null;

                // Node types named by the current biome goal are revealed immediately in every new
                // row.
                if (!ReferenceEquals(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.CurrentBiomeGoal, null))
                {
                    affectedNodeTypes = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.CurrentBiomeGoal.GetAffectedNodeTypes();
                }

                foreach (var minimapRowInfo in newBiomeRows)
                {
                    IReadOnlyList<MinimapIcon> minimapIcons = minimapRowInfo.GetMinimapIcons();

                    for (int i = 0; i < minimapIcons.Count; i++)
                    {
                        var minimapIcon = minimapIcons[i];

                        if (i > 0)
                        {
                            // Links each icon to its left and right neighbours in row order, for
                            // left and right stick moves.
                            minimapIcons[i - 1].SetNextColLink(minimapIcon);
                            minimapIcon.SetPrevColLink(minimapIcons[i - 1]);
                        }

                        if (affectedNodeTypes != null && affectedNodeTypes.Contains(minimapIcon.GetNodeType()))
                        {
                            minimapIcon.Reveal(MinimapIcon.RevealMode.IMMEDIATE_NO_ANIM);
                        }
                    }
                }

                // Height covered by the new rows: four shown rows with a spacer of 5 give 20.
                float biomeHeight = m_yPos - beforeNodeYPosition;
                GameObject graphic = Instantiate(m_biomePerimeterPrefab, m_biomePerimeterContainer);
                BiomeData biomeData = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(biomeScaffold.GetBiomeType());
                graphic.GetComponent<Image>().sprite = biomeData.GetMinimapArt();

                var rectTransform = graphic.GetComponent<RectTransform>();
                var sizeDelta = rectTransform.sizeDelta;
                sizeDelta.y = biomeHeight;
                rectTransform.sizeDelta = sizeDelta;

                // Lays the later biomes out again directly after the new one, one spacer per row,
                // and refreshes each biome's links after its rows have moved. m_yPos ends at the
                // full layout height.
                if (prepend)
                {
                    int numBiomes = m_iconRows.Count;

                    for (int j = biomeIndex + 1; j < numBiomes; j++)
                    {
                        foreach (var row in m_iconRows[j])
                        {
                            row.SetNodeYPosition(m_yPos);
                            m_yPos += m_iconRowSpacer;
                        }

                        foreach (var row in m_iconRows[j])
                        {
                            row.RefreshLinkPositions();
                        }
                    }
                }

                // Content height is the layout height plus two spacers. With m_yPos 100 and spacer
                // 5, the size is 110 and the offset y is -55 + 7.5 = -47.5. The container's
                // position grows by half the size on every call.
                Vector2 size = new Vector2(0.0f, m_yPos + m_iconRowSpacer * 2.0f);

                m_contentContainerObj.GetComponent<RectTransform>().sizeDelta = size;
                m_minimapOffsetObj.transform.localPosition = -size * 0.5f + Vector2.up * m_iconRowSpacer * 1.5f;
                m_contentContainerObj.transform.localPosition += Vector2Utils.ToXY0(size) * 0.5f;
                
                m_perimeterArtObjs.Add(graphic.transform);
                int artSiblingIndex = 0;
                // Gives the newest perimeter art sibling index 0 and the oldest the highest, so in
                // UI draw order the newest is drawn first and the oldest on top.
                for (int i = m_perimeterArtObjs.Count - 1; i >= 0; i--)
                {
                    m_perimeterArtObjs[i].SetSiblingIndex(artSiblingIndex);
                    artSiblingIndex += 1;
                }

                if (m_contentScrollRect != null)
                {
                    // Temporarily scrolls to the bottom to record the content start position, then
                    // puts the user's scroll back.
                    var position = m_contentScrollRect.verticalNormalizedPosition;
                    m_contentScrollRect.verticalNormalizedPosition = 0;
                    m_contentStartPos = m_contentContainerObj.transform.localPosition;
                    m_contentScrollRect.verticalNormalizedPosition = position;
                }
                else
                {
                    Debug.LogError("Minimap: Missing ScrollRect in parent object");
                }
            }
        }
        
        /// <summary>
        /// Skipped until a map with a set biome exists. The label text uses the localization key
        /// biome_name_ followed by the biome type. Biomes without a graph hide the content and show
        /// their minimap sprite and empty-minimap text instead.
        /// </summary>
        public void SetCurrentBiome()
        {
            if(m_mapRef != null && m_mapRef.IsBiomeSet())
            {
                BiomeData data = m_mapRef.GetCurrentBiomeData();
                BiomeType biomeType = data.GetBiomeType();

                // Art
                m_DataContextBhv.SetStringValue("biome_label", Localization.Instance.GetString($"biome_name_{biomeType}"));
                m_DataContextBhv.SetSpriteValue("biome_sprite", data.GetMinimapSprite());

                if (!GetBiomeHasVisibleMinimapGraph(biomeType))
                {
                    m_contentContainerObj.SetActive(false);
                    m_DataContextBhv.SetSpriteValue("minimap_background", data.GetMinimapSprite());
                    m_DataContextBhv.SetStringValue("minimap_background_label", Localization.Instance.GetString(data.GetEmptyMinimapKey()));
                }
                else
                {
                    m_contentContainerObj.SetActive(true);
                    m_DataContextBhv.SetSpriteValue("minimap_background", null);
                    m_DataContextBhv.SetStringValue("minimap_background_label", string.Empty);
                }
            }
        }

        /// <summary>
        /// First icon of the most recently laid-out row. The next biome's first row links to it,
        /// and Reset clears it.
        /// </summary>
        private MinimapIcon _lastBiomeIcon;

        /// <summary>
        /// Background sprite for a node type, taken from the icon data.
        /// </summary>
        public Sprite GetNodeMinimapBackground(NodeType nodeType)
        {
            return m_minimapIconData.GetNodeMinimapBackground(nodeType);
        }

        public Color GetNodeMinimapBackgroundColor(NodeType nodeType)
        {
            return m_minimapIconData.GetNodeMinimapBackgroundColor(nodeType);
        }
    }
}
