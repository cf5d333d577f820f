/*
 * Runs the embark game mode as a singleton. When the game mode manager asks whether EMBARK can be
 * entered, it either restores embark state from the save or tells party actors the embark has
 * started, then picks a biome choice and loads that biome's embark scene additively through
 * Addressables. When that scene has loaded, it becomes the active scene and its
 * EmbarkControllerBhv spawns the party; entry is normally allowed only once both the scene and the
 * party have finished loading. EndEmbark notifies the actors, raises the next-biome event and
 * switches to DRIVING. On leaving EMBARK, the stored biome choice goes to the map manager, the
 * loading flags are reset and the embark scenes are unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Loading;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Assets.Code.Embark
{
    public class EmbarkBhv : SingletonMonoBehaviour<EmbarkBhv>, IGameModeEnterAsyncPreStart, IGameModeExitComplete, IGameModeEnterStart
    {
        /// <summary>
        /// Unloaded by force together with the current embark scene whenever EMBARK is exited.
        /// </summary>
        private string m_relationshipTestScene = "relationship_test";
        
        /// <summary>
        /// JSON property that holds the biome choice in SaveToJson and LoadFromJson.
        /// </summary>
        public static readonly string NEXT_BIOME_CHOICE_KEY = "biomeChoice";
        
        /// <summary>
        /// Marks a starting scene as an embark scene. In the debug fallback, the text after it is
        /// cast to a BiomeType, for example "forest" from "x_embark_forest".
        /// </summary>
        private static readonly string EMBARK_SCENE_PREFIX = "embark_";
        
        /// <summary>
        /// Set by SetNextBiome or LoadFromJson, read by EndEmbark, and handed to the map manager on
        /// exit. It is not cleared on exit.
        /// </summary>
        private BiomeChoice m_nextBiomeChoice;

        private string m_currentEmbarkScene;
        
        /// <summary>
        /// Set on the first EMBARK pre-start call that begins loading, so later calls do not start
        /// the load again. Both flags are cleared on exit.
        /// </summary>
        private bool m_embarkSceneLoading;
        private bool m_embarkSceneFinishedLoading;
        
        /// <summary>
        /// Set by the party spawn listener in OnEmbarkSceneLoaded.
        /// </summary>
        private bool m_partyFinishedLoading;

        /// <summary>
        /// True from PostCreate until EndEmbark.
        /// </summary>
        private bool m_embarkIsStarted;

        private bool m_isDebug;

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            
            // Debug mode needs a debug build running in the editor while playing, and then also a
            // starting scene whose name contains the embark prefix.
            m_isDebug = Debug.isDebugBuild && Application.isEditor && Application.isPlaying;
            if (m_isDebug)
            {
                m_isDebug &= TalbeVikSceneManagerBhv.Instance.StartingSceneName.Contains(EMBARK_SCENE_PREFIX);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_isDebug = false;
        }

        /// <summary>
        /// Returns true for any mode other than EMBARK. For EMBARK it returns false until the
        /// campaign has started; after that, the first call starts loading and later calls return
        /// true once both the scene and the party flags are set.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            var readyToTransition = true;
            
            if (nextGameMode == GameModeType.EMBARK)
            {
                readyToTransition = false;

                if (CampaignBhv.Instance.IsCampaignStarted)
                {
                    if (!m_embarkSceneLoading)
                    {
                        m_embarkSceneLoading = true;
                        
                        Debug.Log("Load embark scene");
                        
                        // A load restores the embark state through SaveUtils. A fresh embark
                        // instead calls OnEmbarkStart on each party actor.
                        if (isLoad)
                        {
                            SaveUtils.LoadEmbark();
                        }
                        else
                        {
                            StartEmbark();
                        }
                        
                        PostCreate(isLoad);

                        // A choice that already exists, either set earlier or loaded from a save,
                        // has its embark scene loaded. Passing true starts that load.
                        if (m_nextBiomeChoice != null)
                        {
                            const bool loadSync = true;
                            SetNextBiome(m_nextBiomeChoice, loadSync);
                        }
                        else
                        {
                            // With no choice, the biome comes from the starting scene's name. If
                            // the cast fails, the current boss's end biome is used instead.
                            var embarkIndex = TalbeVikSceneManagerBhv.Instance.StartingSceneName
                                .IndexOf(EMBARK_SCENE_PREFIX);
                            if (embarkIndex >= 0)
                            {
                                var embarkBiome = CustomEnum<BiomeType>.Cast(
                                    TalbeVikSceneManagerBhv.Instance.StartingSceneName
                                        .Substring(embarkIndex + EMBARK_SCENE_PREFIX.Length));
                                if (embarkBiome == null)
                                {
                                    embarkBiome = RunBhv.Instance.RunManager.Boss.m_EndBiomeType;
                                }

                                if (embarkBiome != null)
                                {
                                    var biomeChoice = new BiomeChoice(new BiomeGenerationData(embarkBiome, 0), null,
                                        null);
                                
                                    // False makes SetNextBiome only store the choice and start no
                                    // scene load, so the scene-loaded callback never runs on this
                                    // path.
                                    const bool asyncLoad = false;
                                    SetNextBiome(biomeChoice, asyncLoad);

                                    //the embark controller and Ui start in the completed state
                                    //-debug is about to spawn a party so set them back to an incomplete state
                                    var embarkController = FindObjectOfType<EmbarkControllerBhv>(true);
                                    if (embarkController != null)
                                    {
                                        embarkController.ForceLoadParty();
                                    }
                                }
                            }

                            // Neither the scene name nor the boss supplied a biome.
                            if (m_nextBiomeChoice == null)
                            {
                                Debug.LogError("Trying to load into an invalid embark scene");
                            }
                            
                            // This path reports ready on the first call whether or not a biome was
                            // found.
                            readyToTransition = true; // bypass loading party
                        }
                    }

                    // Checked on every call, including the call that started the load.
                    if (m_embarkSceneFinishedLoading && m_partyFinishedLoading)
                    {
                        readyToTransition = true;
                    }
                }
            }
            
            return readyToTransition;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.EMBARK)
            {
                // Saves the current game mode each time EMBARK starts being entered.
                SaveUtils.SaveCurrentGameMode();
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.EMBARK)
            {
                var nextGameMode = GameModeMgr.Instance.GetNextMode();
                // The choice is passed on and loaded only when the next mode is DRIVING and a map
                // manager exists.
                if(m_nextBiomeChoice != null && MapMgrBhv.HasInstance(false) && nextGameMode == GameModeType.DRIVING)
                {
                    MapMgrBhv.Instance.SetNextBiome(m_nextBiomeChoice);
                    MapMgrBhv.Instance.LoadNextBiome();
                }

                // Cleared so that the next EMBARK entry loads its scene and party again.
                m_embarkSceneFinishedLoading = false;
                m_embarkSceneLoading = false;

                m_partyFinishedLoading = false;

                TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce(m_currentEmbarkScene);
                TalbeVikSceneManagerBhv.UnloadAdditiveSceneByForce(m_relationshipTestScene);
            }
        }

        /// <summary>
        /// Writes the current choice under NEXT_BIOME_CHOICE_KEY.
        /// </summary>
        public JToken SaveToJson()
        {
            return new JObject
            {
                [NEXT_BIOME_CHOICE_KEY] = JsonSerializationUtils.ToJson(m_nextBiomeChoice)
            };
        }

        public void LoadFromJson(JObject jObject)
        {
            m_nextBiomeChoice = JsonSerializationUtils.FromJson<BiomeChoice>(jObject[NEXT_BIOME_CHOICE_KEY]);
            // PostCreate(true) runs on the deserialized choice straight after it is read.
            m_nextBiomeChoice.PostCreate(true);
        }

        private void StartEmbark()
        {
            var party = CampaignBhv.Instance.Roster.GetPartyActors();
            foreach (var actor in party)
            {
                actor.OnEmbarkStart();
            }
        }

        /// <summary>
        /// Ignores isLoad and only marks the embark as started.
        /// </summary>
        private void PostCreate(bool isLoad)
        {
            m_embarkIsStarted = true;
        }

        /// <summary>
        /// Reached from the outro timeline signal through EmbarkControllerBhv. It reads the stored
        /// choice's fields, so a choice must already be set. Switching to DRIVING then leads to
        /// OnGameModeExitComplete.
        /// </summary>
        public void EndEmbark()
        {
            m_embarkIsStarted = false;
            
            var party = CampaignBhv.Instance.Roster.GetPartyActors();
            foreach (var actor in party)
            {
                actor.OnEmbarkEnd();
            }
            
            EventNextBiomeEmbarked.Trigger(m_nextBiomeChoice.m_BiomeGenerationData.GetBiomeType(), m_nextBiomeChoice.m_BiomeGoal, m_nextBiomeChoice.m_BiomeGoalReward, m_nextBiomeChoice.m_BiomeModifier);
            
            GameModeMgr.Instance.SetMode(GameModeType.DRIVING);
        }

        private void LoadEmbarkScene(AssetReference assetRef)
        {
            StartCoroutine(LoadEmbarkSceneInternal(assetRef));
        }

        /// <summary>
        /// Resolves the asset reference to scene locations and uses only the first one. Its primary
        /// key becomes the scene name that OnEmbarkSceneLoaded matches and that exit unloads. The
        /// location handle is released whether or not a location was found.
        /// </summary>
        private IEnumerator LoadEmbarkSceneInternal(AssetReference assetRef)
        {
            AsyncOperationHandle<IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> locations =  Addressables.LoadResourceLocationsAsync(assetRef, typeof(SceneInstance));
            yield return locations;

            if (locations.Result != null && locations.Result.Count > 0)
            {
                var resource = locations.Result[0];

                Debug.Log("Embark: starting load scene - " + resource.PrimaryKey);

                var loadSucceeded = TalbeVikSceneManagerBhv.LoadSceneAdditively(assetRef, resource.PrimaryKey);
                if (loadSucceeded)
                {
                    m_currentEmbarkScene = resource.PrimaryKey;

                    // The handler is subscribed only when the additive load reports success, and
                    // it removes itself once the matching scene arrives.
                    SceneManager.sceneLoaded += OnEmbarkSceneLoaded;
                }
            }
            else
            {
                Debug.Log("Embark: Failed to get asset reference locations");
            }

            Addressables.Release(locations);
        }

        private void OnEmbarkSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Ignores any other scene that finishes loading in the meantime.
            if (scene.name == m_currentEmbarkScene)
            {
                // Makes the embark scene the active one, so newly created objects go into it.
                SceneManager.SetActiveScene(scene);
                    
                // The scene flag is set before the party spawns, so pre-start keeps waiting for
                // the party flag.
                m_embarkSceneFinishedLoading = true;
                Debug.Log("Embark: finished load scene - " + scene.name);

                var embarkController = FindObjectOfType<EmbarkControllerBhv>();
                // If the scene has no controller, no party is spawned and the party flag stays
                // false.
                if ((bool)embarkController)
                {
                    Debug.Log("Embark: started loading party");
                    
                    // Declared as null first so the lambda can refer to itself and unregister
                    // after the first spawn callback.
                    LightweightListener<ActorBhv> onPartySpawned = null;
                    onPartySpawned = new LightweightListener<ActorBhv>(actorBhv =>
                    {
                        Debug.Log("Embark: finished loading party");

                        m_partyFinishedLoading = true;

                        embarkController.Unregister(onPartySpawned);
                    });
                    embarkController.SpawnParty(onPartySpawned);
                }

                SceneManager.sceneLoaded -= OnEmbarkSceneLoaded;
            }
        }

        /// <summary>
        /// Always stores the choice. When startLoad is true, it also looks up the biome's embark
        /// scene in BiomeDataMgr and starts loading it asynchronously.
        /// </summary>
        public void SetNextBiome(BiomeChoice biome, bool startLoad)
        {
            m_nextBiomeChoice = biome;

            if (startLoad)
            {
                var biomeType = m_nextBiomeChoice.m_BiomeGenerationData.GetBiomeType();
                var embarkScene = BiomeDataMgr.Instance.GetBiomeData(biomeType).GetEmbarkScene();

                LoadEmbarkScene(embarkScene);
            }
        }

        public BiomeChoice NextBiomeChoice => m_nextBiomeChoice;

        public bool EmbarkIsStarted => m_embarkIsStarted;

        public bool IsDebug => m_isDebug;
    }
}
