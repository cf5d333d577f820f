/*
 * Drives the stagecoach sounds while the game is in DRIVING mode. Entering that mode subscribes to
 * game events, sets the barricade global parameter to 0, allocates a reusable pet squeal instance
 * once, and starts a looping event that follows the vehicle's transform. Leaving it unsubscribes,
 * stops the loop, resets the global and releases trophy asset references. While the loop plays,
 * Update sends a fresh parameter set every frame, built from run values, roster size, vehicle
 * control and the velocity that FixedUpdate caches from the vehicle's rigidbody. Road events, fast
 * travel changes and vehicle spawns trigger the squeal, one-shot events or another attempt to
 * start the loop.
 */
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Utils;
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Audio.Sfx
{
    /// <summary>
    /// All listeners, the loop and the squeal allocation begin in OnGameModeEnterStart. Without
    /// that call Update finds no playing instance, and only FixedUpdate keeps sampling the
    /// velocity.
    /// </summary>
    public class StagecoachSfxBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// These names are sent on the looping stagecoach event by TrySetParams, so each must match
        /// a parameter that event defines.
        /// </summary>
        private const string CARRIAGE_MATERIAL_PARAM_NAME = "carriage_material";
        private const string ARMOR_HEALTH_PARAM_NAME = "stagecoach_armour";
        private const string WHEEL_HEALTH_PARAM_NAME = "stagecoach_health";
        private const string PARTY_SIZE_PARAM_NAME = "party_size";
        private const string SPEED_PERCENT_PARAM_NAME = "carriage_velocity_percent";
        private const string TURNING_STRENGTH_PARAM_NAME = "turning_strength";
        private const string USER_INPUT_FORWARD_PARAM_NAME = "stagecoach_user_input_forward";
        /// <summary>
        /// This one is sent as a global parameter through AudioMgr.TrySetGlobalParams rather than
        /// on the looping instance.
        /// </summary>
        private const string STOPPING_AT_BARRICADE_PARAM_NAME = "stopping_at_barricade";
        /// <summary>
        /// Each entry is one parameter that GetTrophyLoopSfxPairs sets to 0 or 1, depending on
        /// whether an equipped trophy's resource names it as its equipped loop parameter.
        /// </summary>
        private static readonly string[] TROPHY_PARAM_NAMES = new string[]
        {
            "trophy_child",
            "trophy_general",
            "trophy_librarian",
            "trophy_leviathan"
        };

        /// <summary>
        /// Labeled parameter on the pet squeal event; TryPlayPetSqueal sets it to the equipped
        /// pet's label, cut from its item id.
        /// </summary>
        public const string PET_SQUEAL_PARAM_NAME = "pet_type";

        /// <summary>
        /// Passed to AudioMgr.Play together with m_eventInst by reference, with the vehicle
        /// transform to follow.
        /// </summary>
        [SerializeField]
        [Tooltip("The event all stagecoach audio parameters are passed to.")]
        private EventReference m_audioEventRef;

        [SerializeField]
        [Tooltip("When the stagecoach starts fast travelling.")]
        private EventReference m_fastTravelStartEventRef;

        [SerializeField]
        [Tooltip("When the stagecoach stops fast travelling.")]
        private EventReference m_fastTravelEndEventRef;

        /// <summary>
        /// Allocated into m_petSquealEventInst and reused for every squeal rather than played as a
        /// new event each time.
        /// </summary>
        [SerializeField]
        [Tooltip("When the stagecoach hits certain road events like traps. Applies to all pets.")]
        private EventReference m_petSquealEventRef;

        public EventReference PetSquealEventRef => m_petSquealEventRef;

        /// <summary>
        /// Handle for the looping stagecoach event. Update sends parameters only while it is
        /// playing, and Play refuses to start a second one.
        /// </summary>
        private EventInstance m_eventInst;

        /// <summary>
        /// Allocated on the first DRIVING entry when not valid, kept across later entries and
        /// released only in OnDestroy.
        /// </summary>
        private EventInstance m_petSquealEventInst;

        /// <summary>
        /// FixedUpdate writes this from the vehicle rigidbody and TrySetParams reads it. It keeps
        /// the last sampled value whenever the vehicle is missing.
        /// </summary>
        private Vector3 m_currentStagecoachVelocity;

        private void Awake()
        {
        }

        /// <summary>
        /// Only the squeal instance is released here; the looping instance is handled by Stop when
        /// DRIVING is left.
        /// </summary>
        private void OnDestroy()
        {
            if (m_petSquealEventInst.isValid())
            {
                FMOD.RESULT result = m_petSquealEventInst.release();

                if (result != FMOD.RESULT.OK)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        string.Format("Couldn't release pet squeal {0} ({1}).",
                        nameof(EventInstance),
                        result),
                        gameObject);
                }
            }

            // Cleared so that isValid reports false afterwards, whether or not the release
            // succeeded.
            m_petSquealEventInst = default;
        }

        /// <summary>
        /// Only DRIVING entries act, and isLoad is not consulted.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                AddListeners();

                // Sets the barricade global to 0 so driving starts without the stop state, until
                // TrySetParams reads it from the vehicle.
                ResetGlobalParams();

                // Allocated only when no valid instance exists, so repeated DRIVING entries reuse
                // the same one; a failed allocation is only logged.
                if (!m_petSquealEventInst.isValid())
                {
                    m_petSquealEventInst = SingletonMonoBehaviour<AudioMgr>.Instance.Allocate(m_petSquealEventRef);

                    if (!m_petSquealEventInst.isValid())
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            string.Format("Couldn't allocate pet squeal SFX \"{0}\".",
                            m_petSquealEventRef),
                            gameObject);
                    }
                }

                // This may return without starting if the map manager or vehicle control is
                // missing; HandleEventSpawnedVehicle calls Play again once a vehicle is spawned.
                Play();
            }
        }

        /// <summary>
        /// Undoes the DRIVING setup but keeps the pet squeal instance allocated.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                // Listeners are removed first so that a later spawn or run value event cannot
                // start the loop again or send parameters after Stop.
                RemoveListeners();

                Stop();

                ResetGlobalParams();

                // Releases trophy asset references held by this component, the same owner passed
                // to GetResource in GetTrophyLoopSfxPairs. It covers only the trophies equipped at
                // this moment.
                CleanResourceItems();
            }
        }

        /// <summary>
        /// Each subscription here needs a matching RemoveListener call in RemoveListeners, and all
        /// four use the same flag and priority arguments.
        /// </summary>
        private void AddListeners()
        {
            EventManager.AddListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted,
                false,
                -1000);
            EventManager.AddListener<EventFastTravelChanged>(HandleEventFastTravelChanged,
                false,
                -1000);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged,
                false,
                -1000);
            EventManager.AddListener<EventSpawnedVehicle>(HandleEventSpawnedVehicle,
                false,
                -1000);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventExecuteRoadEventStarted>(HandleEventExecuteRoadEventStarted);
            EventManager.RemoveListener<EventFastTravelChanged>(HandleEventFastTravelChanged);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
            EventManager.RemoveListener<EventSpawnedVehicle>(HandleEventSpawnedVehicle);
        }

        /// <summary>
        /// Only ROUTE road events count. The route definition, looked up by the event id, decides
        /// whether a squeal is allowed.
        /// </summary>
        private void HandleEventExecuteRoadEventStarted(EventExecuteRoadEventStarted evt)
        {
            if (evt.m_RoadEventCategory != Map.RoadEvents.RoadEventCategory.ROUTE)
            {
                return;
            }

            string roadEventId = evt.m_RoadEventId;
            RouteDefinition routeDefinition = SingletonMonoBehaviour<Library.Library<string, RouteDefinition>>.Instance.GetLibraryElement(roadEventId);

            if (!routeDefinition.m_AllowsPetSqueal)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Ignoring pet squeal for \"" + routeDefinition.m_Id + "\" route.");
                return;
            }

            TryPlayPetSqueal();
        }

        /// <summary>
        /// Fast travel start and end each play a one-shot event at the vehicle; a null reference is
        /// logged and skipped in PlayOneTimeEvent.
        /// </summary>
        private void HandleEventFastTravelChanged(EventFastTravelChanged evt)
        {
            EventReference eventRef;

            if (evt.m_starting)
            {
                eventRef = m_fastTravelStartEventRef;
            }
            else
            {
                eventRef = m_fastTravelEndEventRef;
            }

            PlayOneTimeEvent(eventRef);
        }

        /// <summary>
        /// Any run value change refreshes the parameters at once, on top of the per-frame refresh
        /// in Update.
        /// </summary>
        private void HandleEventRunValueChanged(EventRunValueChanged evt)
        {
            TrySetParams();
        }

        /// <summary>
        /// Tries the loop again when a vehicle appears, covering DRIVING entries where Play found
        /// no vehicle control. If the loop is already playing, Play only logs a warning.
        /// </summary>
        private void HandleEventSpawnedVehicle(EventSpawnedVehicle evt)
        {
            Play();
        }

        /// <summary>
        /// Removes the first four characters, the length of "pet_", without checking that they
        /// match. For the id "pet_cat" it returns "cat"; an id shorter than four characters makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetPetLabelFromItemDefinition(ItemDefinition itemDef)
        {
            return itemDef.m_id.Substring("pet_".Length);
        }

        /// <summary>
        /// Appends one pair per name in TROPHY_PARAM_NAMES, in that order. The value is 1 if any
        /// valid trophy slot's resource lists that name as its equipped loop parameter, otherwise
        /// 0, so an empty trophy inventory yields four zeros. For example, a single trophy whose
        /// resource names "trophy_general" yields 0, 1, 0, 0. The list is only appended to.
        /// </summary>
        private void GetTrophyLoopSfxPairs(ref List<KeyValuePair<string, float>> pairs)
        {
            ItemInventory trophyInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach
                .GetSlotInventory(ItemSlotType.TROPHY);

            foreach (string trophyParamName in TROPHY_PARAM_NAMES)
            {
                float paramValue = 0.0F;

                for (int j = 0; j < trophyInventory.GetNumberOfTotalSlots(); j++)
                {
                    IReadOnlyItemInstance itemInst = trophyInventory.GetItem(j);

                    if (!itemInst.IsValid())
                    {
                        continue;
                    }

                    ItemDefinition itemDef = itemInst.GetItemDefinition();
                    // Requested with this component as owner on each call, which happens every
                    // frame while the loop plays; CleanResourceItems releases by the same owner.
                    var resource = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemDef.m_id, true, this);

                    if (resource.m_equippedSfxLoopParamName != trophyParamName)
                    {
                        continue;
                    }

                    // One match is enough, so the remaining slots are skipped for this name.
                    paramValue = 1.0F;

                    break;
                }

                pairs.Add(new KeyValuePair<string, float>(
                    trophyParamName,
                    paramValue
                ));
            }
        }

        /// <summary>
        /// Walks every trophy slot and releases the resource reference of each valid item for this
        /// owner.
        /// </summary>
        private void CleanResourceItems()
        {
            ItemInventory trophyInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY);
            int numSlots = trophyInventory.GetNumberOfTotalSlots();

            for (int ii = 0; ii < numSlots; ++ii)
            {
                IReadOnlyItemInstance itemInst = trophyInventory.GetItem(ii);

                if (!itemInst.IsValid())
                {
                    continue;
                }

                ItemDefinition itemDef = itemInst.GetItemDefinition();

                Singleton<ResourceDatabaseItem>.Instance.CleanAssetReference(itemDef.m_id, this);
            }
        }

        /// <summary>
        /// Wraps the barricade state as 1 or 0 and sends it as a global parameter; a failure is
        /// logged and not retried.
        /// </summary>
        private void SetStoppingAtBarricadeGlobalParam(bool isStoppingAtBarricade)
        {
            KeyValuePair<string, float>[] pairs = new KeyValuePair<string, float>[]
            {
                new KeyValuePair<string, float>(STOPPING_AT_BARRICADE_PARAM_NAME, isStoppingAtBarricade ? 1F : 0F)
            };

            if (!SingletonMonoBehaviour<AudioMgr>.Instance.TrySetGlobalParams(pairs))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't set stopping at barricade global param (pairs: " + string.Join(",", pairs) + ").",
                    gameObject);
            }
        }

        /// <summary>
        /// Only the barricade global is reset here; the parameters on the looping instance are not
        /// touched.
        /// </summary>
        private void ResetGlobalParams()
        {
            SetStoppingAtBarricadeGlobalParam(false);
        }

        /// <summary>
        /// Refuses to start a second loop. It then needs both the map manager and its vehicle
        /// control so the event can follow the vehicle's transform; each missing piece logs a
        /// warning and returns without playing.
        /// </summary>
        private void Play()
        {
            if (AudioEventUtils.IsInstancePlaying(m_eventInst))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Stagecoach event instance is already playing.",
                    gameObject);
                return;
            }

            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing MapMgrBhv instance for stagecoach audio.",
                    gameObject);
                return;
            }

            IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

            if (vehicleControl == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing vehicle control for stagecoach audio.",
                    gameObject);
                return;
            }

            Transform followTransform = vehicleControl.gameObject.transform;
            AudioMgr audioMgr = SingletonMonoBehaviour<AudioMgr>.Instance;
            // m_eventInst is passed by reference, so the call can write back the instance that
            // Update, TrySetParams and Stop use.
            audioMgr.Play(m_audioEventRef, followTransform, ref m_eventInst);
        }

        /// <summary>
        /// Has the same prerequisites as Play, plus a non-null reference. No handle is kept here,
        /// so this event cannot be stopped or given parameters later.
        /// </summary>
        private void PlayOneTimeEvent(EventReference eventRef)
        {
            if (eventRef.IsNull)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing audio event path for stagecoach audio - one time event.",
                    gameObject);
                return;
            }

            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing MapMgrBhv instance for stagecoach audio.",
                    gameObject);
                return;
            }

            IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

            if (vehicleControl == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Missing vehicle control for stagecoach audio.",
                    gameObject);
                return;
            }

            Transform followTransform = vehicleControl.gameObject.transform;
            AudioMgr audioMgr = SingletonMonoBehaviour<AudioMgr>.Instance;
            audioMgr.Play(eventRef, followTransform);
        }

        /// <summary>
        /// Uses the first valid pet slot only, and with no pet it logs and plays nothing. A failure
        /// to set the pet label is logged, but the squeal is still started.
        /// </summary>
        private void TryPlayPetSqueal()
        {
            if (!SingletonMonoBehaviour<RunBhv>.HasInstance())
            {
                Debug.LogError("Missing RunBhv instance for pet squeal SFX.", gameObject);

                return;
            }

            ItemInventory petInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach
                .GetSlotInventory(ItemSlotType.PET);
            string equippedPetLabel = null;

            for (int j = 0; j < petInventory.GetNumberOfTotalSlots(); j++)
            {
                IReadOnlyItemInstance itemInst = petInventory.GetItem(j);

                if (!itemInst.IsValid())
                {
                    continue;
                }

                ItemDefinition itemDef = itemInst.GetItemDefinition();

                equippedPetLabel = GetPetLabelFromItemDefinition(itemDef);

                break;
            }

            // This also catches an id of exactly "pet_", which yields an empty label.
            if (string.IsNullOrEmpty(equippedPetLabel))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "No valid pet equipped for squeal SFX.");

                return;
            }

            FMOD.RESULT result = m_petSquealEventInst.setParameterByNameWithLabel(PET_SQUEAL_PARAM_NAME, equippedPetLabel);

            if (result != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        string.Format("Couldn't set pet squeal SFX \"{0}\" parameter to \"{1}\" ({2}).",
                        PET_SQUEAL_PARAM_NAME,
                        equippedPetLabel,
                        result),
                        gameObject);
            }

            result = m_petSquealEventInst.start();

            if (result != FMOD.RESULT.OK)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                        string.Format("Couldn't play pet squeal SFX ({0}).",
                        result),
                        gameObject);
            }
        }

        /// <summary>
        /// Builds the full parameter set for the loop from the current game state and sends it in
        /// one call. It then copies the vehicle's barricade stop into the global parameter.
        /// </summary>
        private void TrySetParams()
        {
            IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

            if (vehicleControl == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't get vehicle control for stagecoach audio params.",
                    gameObject);
                return;
            }

            // Always 0; nothing here selects another material.
            int carriageMaterial = 0;
            RunValues runValues = SingletonMonoBehaviour<RunBhv>.Instance.RunValues;
            // Armor and wheel health are sent as the percentage RunValues reports, without
            // rescaling here.
            float armorHealth = runValues.GetPercentage(RunValueType.STAGE_COACH_ARMOR);
            float wheelsHealth = runValues.GetPercentage(RunValueType.STAGE_COACH_WHEELS);
            int partyGuidsCount = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(
                RosterStatusType.PARTY).Count;
            float speedRatio = vehicleControl.GetSpeedRatio();
            // Uses only the world-space x component of the cached velocity, scaled by 8, so a
            // sideways speed of -0.5 gives 4. The value is not clamped here.
            float turnStrengthProcent = Mathf.Abs(m_currentStagecoachVelocity.x) * 8;
            // Any positive acceleration multiplier counts as forward input and is sent as 1; zero
            // or a negative value sends 0.
            bool isUserInputForward = vehicleControl.GetAccelMultiplier() > 0;

            List<KeyValuePair<string, float>> paramPairs = new List<KeyValuePair<string, float>>()
            {
                new KeyValuePair<string, float>(CARRIAGE_MATERIAL_PARAM_NAME, carriageMaterial),
                new KeyValuePair<string, float>(ARMOR_HEALTH_PARAM_NAME, armorHealth),
                new KeyValuePair<string, float>(WHEEL_HEALTH_PARAM_NAME, wheelsHealth),
                new KeyValuePair<string, float>(PARTY_SIZE_PARAM_NAME, partyGuidsCount),
                new KeyValuePair<string, float>(SPEED_PERCENT_PARAM_NAME, speedRatio),
                new KeyValuePair<string, float>(TURNING_STRENGTH_PARAM_NAME, turnStrengthProcent),
                new KeyValuePair<string, float>(USER_INPUT_FORWARD_PARAM_NAME, isUserInputForward ? 1 : 0)
            };

            // Adds the four trophy pairs after the seven fixed ones, giving eleven parameters per
            // call.
            GetTrophyLoopSfxPairs(ref paramPairs);

            AudioMgr.ParamData audioParams = new AudioMgr.ParamData(paramPairs.ToArray());
            
            if (!SingletonMonoBehaviour<AudioMgr>.Instance.TrySetParams(m_eventInst, audioParams))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    "Couldn't set stagecoach audio params \"" + string.Join(",", paramPairs) + "\".",
                    gameObject);
            }

            // This runs even when setting the instance parameters failed.
            SetStoppingAtBarricadeGlobalParam(vehicleControl.IsStoppingForBarricade());
        }

        private void Stop()
        {
            if (!SingletonMonoBehaviour<AudioMgr>.Instance.Stop(m_eventInst, true))
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG,
                    string.Format("Couldn't stop stagecoach audio \"{0}\".",
                    m_audioEventRef),
                    gameObject);
            }
        }

        /// <summary>
        /// Parameters are sent every frame, but only while the loop instance is playing.
        /// </summary>
        private void Update()
        {
            if (AudioEventUtils.IsInstancePlaying(m_eventInst))
            {
                TrySetParams();
            }
        }

        /// <summary>
        /// Samples the vehicle's velocity on the physics step. Each missing prerequisite (run,
        /// started run, map manager, vehicle control, rigidbody) leaves the previous value in
        /// place.
        /// </summary>
        private void FixedUpdate()
        {
            if (!SingletonMonoBehaviour<RunBhv>.HasInstance())
            {
                return;
            }
            else if (!SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
            {
                return;
            }
            else if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
            {
                return;
            }

            IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

            if (vehicleControl == null)
            {
                return;
            }

            Rigidbody vehicleRigidbody = vehicleControl.VehicleRigidbody;

            if (vehicleRigidbody == null)
            {
                return;
            }

            m_currentStagecoachVelocity = vehicleRigidbody.velocity;
        }
    }
}
