using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;
using System;
using Assets.Code.Math;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Library;
using Assets.Code.Game;
using System.Linq;
using Assets.Code.Rendering.Lighting;
using Assets.Code.DLC;
using Assets.Code.Weather;
using UnityEngine.ResourceManagement.AsyncOperations;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Grid;
using Assets.Code.Resource;
using Assets.Code.Management;
using Assets.Code.Utils.Attributes;
using Assets.Code.Map.Generation.Overrides;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using JetBrains.Annotations;

namespace Assets.Code.Map.Generation.Biome
{
    [CreateAssetMenu(fileName = "BiomeData", menuName = "TalbeVik/Biome/Biome")]
    public class BiomeData : ScriptableObject, System.IComparable<BiomeData>
    {
        /// <summary>
        /// These strings equal the names of the serialized fields m_addressableLabels and
        /// m_useFirstSkirtTilesInSecondSkirt, so renaming either field means updating the matching
        /// constant as well.
        /// </summary>
        public const string PROPERTY_ADDRESSABLE_LABELS = "m_addressableLabels";
        public const string PROPERTY_USE_FIRST_SKIRT_IN_SECOND_SKIRT = "m_useFirstSkirtTilesInSecondSkirt";

        /// <summary>
        /// Converted to BiomeType by GetBiomeType, used as the sort key in CompareTo, and its name
        /// is the library key in TryCreateRoadEvent and appears in the error messages.
        /// </summary>
        [SerializeField] private SelectionBiomeType m_type;
        [SerializeField] private AssetReferenceSprite m_choiceSpriteRef; // The choice sprite (the big one the player sees when picking between 3 biomes)
        [SerializeField] private AssetReferenceSprite m_choiceFrameSpriteRef;
        [SerializeField] private bool m_useFirstSkirtTilesInSecondSkirt;
        [SerializeField] private int m_additionalDecorPasses; // How many times should we decorate to not be as sparse
        [SerializeField] private int m_additionalFirstSkirtPasses;
        /// <summary>
        /// Returned unchanged by GetNumberOfAdditionalSecondSkirtPasses; unlike the other two pass
        /// counts it starts at 2 rather than 0 on a new asset.
        /// </summary>
        [SerializeField] private int m_additionalSecondSkirtPasses = 2;
        /// <summary>
        /// Each label here is intersected with every owned DLC label in
        /// PreloadAddressablesFromDLCLabels, so a prefab is only picked up when it carries both
        /// labels of a pair.
        /// </summary>
        [SerializeField] private Assets.Code.Resource.AddressableLabelsValue m_addressableLabels = new Assets.Code.Resource.AddressableLabelsValue();
        [SerializeField] private List<BiomeRowSetConfiguration> m_rowSetConfigurations; // generators for fuel, ore, and special buildings
        [SerializeField] private Sprite m_minimapSprite;
        [SerializeField] private string m_emptyMinimapLocString; // the name of the non-biome specific generic miniMap you enter before the node
        [SerializeField] private Sprite m_minimapPerimeterArt;
        [SerializeField] private Sprite m_innBiomeBGArt;
        [SerializeField] private WeatherDefinition[] m_weatherDefs;
        /// <summary>
        /// Loaded one reference at a time in PreloadAddressables rather than by label query; the
        /// loaded containers land in m_lightingContainers, which GetLighting indexes.
        /// </summary>
        [SerializeField] private AssetReferenceT<EnvironmentLightingContainer>[] m_lightingContainerRef;
        /// <summary>
        /// GetActiveShape and GetActiveShapeOffset choose between the driving and execute-node
        /// shapes and offsets below; the stage-coach shape has its own getter and no offset.
        /// </summary>
        [SerializeField] private CustomShape m_stageCoachActiveShape = default;
        [SerializeField] private CustomShape m_drivingActiveShape = default;
        [SerializeField] private float m_drivingActiveShapeOffset = default;
        [SerializeField] private CustomShape m_executeNodeActiveShape = default;
        [SerializeField] private float m_executeNodeActiveShapeOffset = default;

        /// <summary>
        /// GetRoadEventGenerationData picks one of these four by RoadEventCategory.
        /// </summary>
        [SerializeField] private RoadEventGenerationData m_objectGenData;
        [SerializeField] private RoadEventGenerationData m_banterGenData;
        [SerializeField] private RoadEventGenerationData m_routeGenData;
        [SerializeField] private RoadEventGenerationData m_ambushGenData;

        /// <summary>
        /// GetRowSpacing, GetMaxRowHeight and GetSkirtToHeavyTileStepRatio all forward to this
        /// object.
        /// </summary>
        [SerializeField] private RowGenerationData m_rowGenData = new RowGenerationData();

        /// <summary>
        /// Each entry is initialized by Initialize, consulted by GetMaxNumberOfNodesPerRow for the
        /// widest row, and picked by run length in GetRunLengthNodeGenData, where the last entry
        /// also covers every longer run.
        /// </summary>
        [SerializeField, Header("Node Gen")] 
        private List<NodeGenData> m_RunLengthNodeGenDatas = new List<NodeGenData>();

        /// <summary>
        /// Private and without SerializeField, so Unity does not save these lists with the asset;
        /// SortLoadedPrefabs fills them after each load and ClearPrefabData empties them.
        /// </summary>
        private List<TileNodeBhv>   m_nodePrefabs    = new List<TileNodeBhv>();
        private List<TileRoadBhv>   m_roadPrefabs    = new List<TileRoadBhv>();
        private List<TileDecorBhv>  m_decorPrefabs   = new List<TileDecorBhv>();
        private List<TileSkirtBhv>  m_firstSkirtPrefabs  = new List<TileSkirtBhv>();
        private List<TileSkirtBhv>  m_secondSkirtPrefabs = new List<TileSkirtBhv>();

        [SerializeField, RangeBounds( 0f, 10000f )] RangeI m_rowsToElevationChange = new RangeI(2, 8);
        [SerializeField, Range( 0f, 1f )] float m_elevationRiseChance = 0.5f;
        [SerializeField] int m_numberOfRowsLeftBehind = 1; // before we slide the entire map and create a new row for every row we create
        [SerializeField] int m_numberOfRowsInAdvance = 2; // before we slide the entire map and create a new row for every row we create
        
        // Sorted unique shapes of each tile type
        private List<GridShapeDescription>       m_sortedRoadShapeConfigurations;
        /// <summary>
        /// These and the road shape list above stay null until InitTileShapes runs, so the
        /// GridShapeDescriptions getters return null before the first finished load.
        /// </summary>
        private List<GridShapeDescription>       m_sortedDecorShapeConfigurations;
        private List<GridShapeDescription>       m_sortedFirstSkirtShapeConfigurations;
        private List<GridShapeDescription>       m_sortedSecondSkirtShapeConfigurations;

        // I wish Unity would support dictionaries in the Editor
        private List<List<TileNodeBhv>>     m_tilePrefabMap = new List<List<TileNodeBhv>>();

        /// <summary>
        /// Reusable buffer that RandomUtils.RandomizedOrderInto refills with a shuffled index order
        /// in CreateNodeTile.
        /// </summary>
        private List<int> m_tempRandomizedIndices = new List<int>();

        /// <summary>
        /// Keyed by the road-event prefab's GameObject name; TryCreateRoadEvent looks entries up by
        /// a RoadEventDefinition id, so each prefab's name has to equal the id of its definition.
        /// </summary>
        private Dictionary<string, RoadEventBhv>    m_roadEventMap = new Dictionary<string, RoadEventBhv>();
        /// <summary>
        /// Scratch list reused by TryCreateRoadEvent; it is cleared at the start of each call and
        /// holds at most one id.
        /// </summary>
        private List<string>                        m_roadEventResult = new List<string>();

        /// <summary>
        /// Mixes two kinds of entries: IResourceLocation objects added by the label coroutine and
        /// lighting asset references added by PreloadAddressables. Loading only counts as finished
        /// once both kinds are removed, which SortLoadedPrefabs and the lighting load callbacks do.
        /// </summary>
        [System.NonSerialized] private List<object> m_pendingAddressables = new List<object>();
        /// <summary>
        /// Handle of the single batch load of all label-matched prefabs; GetLoadedRatio reports its
        /// progress, and UnloadAllAddressableLists or a restarted PreloadAddressables releases it.
        /// </summary>
        [System.NonSerialized] private AsyncOperationHandle<IList<GameObject> > m_AddressableLoadingHandle;
        [System.NonSerialized] private bool m_startedPreload;
        [System.NonSerialized] private bool m_finishedLoadingAddressables;
        /// <summary>
        /// Set when UnloadAddressables is called before loading has finished;
        /// TryToFinalizeLoadingAddressables, or a restarted PreloadAddressables, then performs the
        /// unload, and UnloadAllAddressableLists clears the flag.
        /// </summary>
        [System.NonSerialized] private bool m_unloadAddressablesOnceFinished;
        [System.NonSerialized] private bool m_initializedTileShapes;
        /// <summary>
        /// Non-null while the label coroutine runs; TryToFinalizeLoadingAddressables waits for it
        /// to be null as well as for m_pendingAddressables to empty.
        /// </summary>
        [System.NonSerialized] private Coroutine m_PreloadCoroutine = null;

        /// <summary>
        /// Filled from m_lightingContainerRef as each reference finishes loading; emptied only by
        /// UnloadAllAddressableLists.
        /// </summary>
        private List<EnvironmentLightingContainer>  m_lightingContainers = new List<EnvironmentLightingContainer>();

        //cached
        private List<int> m_requiredAfterRowBuffer; //rows after this one it is ok to look at in calculating the row spacing at a given index
        private List<int> m_requiredBeforeRowBuffer; //rows before this one it is ok to look at in calculating the row spacing at a given index

        [Space(5f)]
        [SerializeField] private AssetReference m_embarkScene = null;

        //------------------------------ ↑ Data ↑ ----------------------------
        //------------------------------ ↓ Functionality ↓ ----------------------------

        public static BiomeData CreateEditorCustomBiomeData() => null;

        /// <summary>
        /// A biome that has already started preloading is unloaded first through Reset, then every
        /// NodeGenData entry is initialized. Reset also clears m_startedPreload, so a later
        /// PreloadAddressables call does not log the already-started error.
        /// </summary>
        public void Initialize()
        {
            if( m_startedPreload )
            {
                Reset();
            }
            foreach( NodeGenData nodeGenData in m_RunLengthNodeGenDatas )
            {
                nodeGenData.Initialize();
            }
        }
        /// <summary>
        /// Only unloads; NodeGenData entries and serialized settings are left as they are.
        /// </summary>
        public void Reset() => UnloadAddressables();

        // whenever the addressables are done, will call out and let editor prefabs finish as well as final biome check initializes
        public void PreloadAddressables(bool loadForEditor, bool initTileShapes)
        {
            // Blocks the calling thread on every reference whose load has not completed yet, so
            // the lighting loads started below have ended by the time PreloadAddressables returns
            // in play mode.
            void WaitForComplete( IEnumerable<AssetReference> assetReferences )
            {
                foreach (AssetReference assetRef in assetReferences)
                {
                    if (!assetRef.IsDone)
                    {
                        assetRef.OperationHandle.WaitForCompletion();
                    }
                }
            }
        
            // Both checks only log; the method still carries on and restarts loading.
            if( m_startedPreload )
            {
                Debug.LogError($"Preloading {m_type.GetName()} when already started preloading");
            }

            if( m_finishedLoadingAddressables )
            {
                Debug.LogError($"Preloading {m_type.GetName()} when already fully loaded");
            }

            m_startedPreload = true;
        
            m_finishedLoadingAddressables = false;

            // A label coroutine still running from an earlier call is stopped before a new one
            // starts. The IResourceLocation entries it queued would never be removed now, so they
            // are dropped from the pending list; lighting entries stay, since their callbacks
            // still run.
            if (m_PreloadCoroutine != null)
            {
                MonoBehaviourRunner.StopRoutine(m_PreloadCoroutine);
                m_PreloadCoroutine = null;
                m_pendingAddressables.RemoveAll(pending => pending is IResourceLocation);
                // If an unload was requested while that load was running it happens now, which
                // releases the batch handle along with everything else; otherwise only the batch
                // handle is released.
                if (m_unloadAddressablesOnceFinished)
                {
                    UnloadAllAddressableLists();
                }
                else if (m_AddressableLoadingHandle.IsValid())
                {
                    Addressables.Release(m_AddressableLoadingHandle);
                }
            }

            // When loadForEditor is set no coroutine runs, so label-matched prefabs are not loaded
            // here and only the lighting references are handled.
            if (!loadForEditor)
            {
                m_PreloadCoroutine = MonoBehaviourRunner.RunRoutine(PreloadAddressablesFromDLCLabels());
            }

            // Lighting doesnt use labels, because doing a Label Query for IReadOnlyList<EnvironmentLightingContainer> dont work
            foreach (AssetReferenceT<EnvironmentLightingContainer> lightingContainer in m_lightingContainerRef)
            {
                // A reference that already holds its asset is added straight away and never enters
                // the pending list.
                if (lightingContainer.IsDone && lightingContainer.Asset != null)
                {
                    EnvironmentLightingContainer container = lightingContainer.Asset as EnvironmentLightingContainer;
                
                    m_lightingContainers.Add(container);
                }
                else if (Application.isPlaying)
                {
                    // The reference goes into the pending list before its load starts, so
                    // TryToFinalizeLoadingAddressables cannot see an empty list and finish while
                    // this load is still running.
                    m_pendingAddressables.Add(lightingContainer);
                
                    lightingContainer.LoadAssetAsync().Completed += (handle)=>
                    {
                        m_pendingAddressables.Remove(lightingContainer);
                        if (handle.Result != null)
                        {
                            m_lightingContainers.Add(handle.Result);
                        }
                        // Whichever load finishes last, this callback or the label coroutine, is
                        // the one whose call actually finalizes loading.
                        TryToFinalizeLoadingAddressables( true );
                    };
                }
            }
            WaitForComplete( m_lightingContainerRef );
        }

        /// <summary>
        /// Clears m_startedPreload at once, so prefabs that SortLoadedPrefabs registers after this
        /// point are not added to the lists. A finished load is released now; an unfinished one is
        /// flagged and released by TryToFinalizeLoadingAddressables when its last load completes.
        /// </summary>
        public void UnloadAddressables()
        {
            m_startedPreload = false;

            if( m_finishedLoadingAddressables )
            {
                UnloadAllAddressableLists();
            }
            else
            {
                m_unloadAddressablesOnceFinished = true;
            }

            // The node lookup is emptied in both cases, so GetNodeTilePrefabs(NodeType) and
            // CreateNodeTile index into an empty list until InitTileShapes rebuilds it.
            m_tilePrefabMap.Clear();

            m_finishedLoadingAddressables = false;
        }

        /// <summary>
        /// Empties the component list and releases each asset reference of the given list.
        /// </summary>
        private void UnloadAddressableList<AssetRefT, ComponentT>(List<AssetRefT> addressables, List<ComponentT> components)
        where AssetRefT : AssetReferenceT<GameObject> where ComponentT : MonoBehaviour
        {
            components.Clear();

            // Only do this when we are running the game
            // Otherwise this will unload the addressables in the editor scenes
            if( Application.isPlaying )
            {
                foreach( AssetRefT assetRef in addressables )
                {
                    assetRef.ReleaseAsset();
                }
            }
            else
            {
                components.Clear();
            }
        }

        /// <summary>
        /// Empties every prefab list, the road-event map and the node lookup; the sorted shape
        /// lists, lighting containers and load handle are left untouched.
        /// </summary>
        private void ClearPrefabData()
        {
            m_nodePrefabs.Clear();
            m_roadPrefabs.Clear();
            m_decorPrefabs.Clear();
            m_firstSkirtPrefabs.Clear();
            m_secondSkirtPrefabs.Clear();
            m_roadEventMap.Clear();
            m_tilePrefabMap.Clear();
        }
        
        /// <summary>
        /// Runs as a coroutine through MonoBehaviourRunner and hands nothing back to its caller;
        /// its results reach the object only through SortLoadedPrefabs and
        /// TryToFinalizeLoadingAddressables.
        /// </summary>
        private IEnumerator PreloadAddressablesFromDLCLabels()
        {
            // The goal of this method is to acquire the IResourceLocations from our Addressables System. We can do this manually or we can allow this method to offload that work and
            // this will consolidate asset labels at a base level
            // eg: "DLC_BASE" + "ENV_RUINS" = IList<Locations> of all assets registered to full label "DLC_BASE/ENV_RUINS" from our Unity Addressables Groups
            var locations = new List<IResourceLocation>();
            
            ClearPrefabData(); // clear prior info for refresh

            // load every item of label type
            while( DLCManager.Instance == null )
            {
                yield return null;
            }
            // Each wait loop yields one frame per pass, first until the DLCManager singleton
            // exists and then until all owned DLC content reports loaded, so GetAllOwnedDLCLabels
            // is only called after that point.
            while( !DLCManager.Instance.IsAllOwnedDLCContentLoaded() )
            {
                Debug.Log("ResourceDatabaseAddressable: Waiting for DLCManager.IsAllOwnedDLCContentLoaded");
                yield return null;
            }
            
            // One location query runs per pair of owned DLC label and biome label, each awaited in
            // turn; with 2 owned DLC labels and 3 biome labels that is 6 queries, each returning
            // only GameObject locations that carry both labels of its pair.
            List<string> labels = DLCManager.Instance.GetAllOwnedDLCLabels();
            foreach( string dlcLabel in labels )
            {
                foreach (string bucketLabel in m_addressableLabels.Labels)
                {
                    yield return AddressableUtils.LoadResourceLocations(new [] { dlcLabel, bucketLabel }, typeof(GameObject), Addressables.MergeMode.Intersection,
                        (bool success, IList<IResourceLocation> list) =>
                        {
                            // A failed query adds nothing and the loop moves on to the next label
                            // pair.
                            if( !success )
                            {
                                return;
                            }
                            
                            for (int i = 0; i < list.Count; i++)
                            {
                                // Only locations whose InternalId ends in .prefab are kept. A
                                // location matched by more than one label pair is added once per
                                // match, and since SortLoadedPrefabs removes one pending entry per
                                // loaded result, the pending count still reaches zero.
                                if( list[i].InternalId.EndsWith( ".prefab" ) )
                                {
                                    locations.Add(list[i]);
                                    m_pendingAddressables.Add(list[i]);
                                }
                            }
                        }
                    );
                }
            }
            
            // Load all prefabs found for the labels of the owned DLCs at once
            m_AddressableLoadingHandle = Addressables.LoadAssetsAsync<GameObject>((IList<IResourceLocation>)locations, null);
            // Waits for the batch load. SortLoadedPrefabs pairs prefabs[i] with locations[i], so
            // it depends on the results coming back in the same order as locations.
            yield return m_AddressableLoadingHandle;
            
            // When the load fails, the error is logged and loading finalizes without the prefabs.
            if (m_AddressableLoadingHandle.OperationException != null)
            {
                Debug.LogException(m_AddressableLoadingHandle.OperationException, this);
                // SortLoadedPrefabs does not run for this load, so the location entries are
                // removed here instead; otherwise the pending list would never empty and loading
                // would never finalize.
                m_pendingAddressables.RemoveAll(pending => pending is IResourceLocation);
                m_PreloadCoroutine = null;
                TryToFinalizeLoadingAddressables( /*runtime*/ true );
            }
            else
            {
                SortLoadedPrefabs(m_AddressableLoadingHandle.Result, locations, /*runtime*/ true);

                // The coroutine reference is cleared before finalizing because
                // TryToFinalizeLoadingAddressables only completes when it is null.
                m_PreloadCoroutine = null;
                TryToFinalizeLoadingAddressables( /*runtime*/ true );
            }
        }
        
        /// <summary>
        /// Sorts each loaded prefab by the first Tile found in its hierarchy into the list for its
        /// tile type, or registers it as a road event when it has no Tile, and removes its location
        /// from the pending list.
        /// </summary>
        private void SortLoadedPrefabs(IList<GameObject> prefabs, IList<IResourceLocation> locations, bool skipDisabledPrefabs)
        {
            for(int i = 0; i < prefabs.Count; i++)
            {
                Tile tile = prefabs[i].GetComponentInChildren<Tile>();
                // With skipDisabledPrefabs set, a prefab is only sorted as a tile when it has a
                // Tile and that component is enabled. When the flag is clear a missing Tile still
                // reaches the switch, where null matches none of the type patterns.
                if (!skipDisabledPrefabs || (tile != null && tile.enabled))
                {
                    switch( tile )
                    {
                        case TileNodeBhv nodeTile:
                            RegisterTilePrefab(nodeTile, locations[i].InternalId, m_nodePrefabs);
                            break;
                        case TileRoadBhv roadTile:
                            RegisterTilePrefab(roadTile, locations[i].InternalId, m_roadPrefabs);
                            break;
                        case TileDecorBhv decorTile:
                            RegisterTilePrefab(decorTile, locations[i].InternalId, m_decorPrefabs);
                            break;
                        case TileSkirtBhv skirtTile:
                            List<TileSkirtBhv> skirtBhvList = null;
                            switch( skirtTile.TileSkirtType )
                            {
                                // Low skirts feed the first skirt list and High skirts the second.
                                case TileSkirtBhv.SkirtType.Low:
                                    skirtBhvList = m_firstSkirtPrefabs;
                                    break;
                                case TileSkirtBhv.SkirtType.High:
                                    skirtBhvList = m_secondSkirtPrefabs;
                                    break;
                                // An unknown skirt type logs an error and continue jumps to the
                                // next prefab, skipping the rest of this iteration.
                                default:
                                    Debug.LogError($"{nameof(TileSkirtBhv.TileSkirtType)} value of {skirtTile.TileSkirtType} unhandled", skirtTile);
                                    continue;
                            }
                        
                            RegisterTilePrefab(skirtTile, locations[i].InternalId, skirtBhvList);
                            break;
                    }
                }

                // Road events are only looked for in prefabs with no Tile, so a prefab holding
                // both is treated purely as a tile. A disabled RoadEventBhv is skipped only when
                // skipDisabledPrefabs is set.
                if(tile == null)
                {
                    RoadEventBhv roadEvent = prefabs[i].GetComponentInChildren<RoadEventBhv>();
                
                    if (roadEvent != null)
                    {
                        if (!skipDisabledPrefabs || roadEvent.enabled)
                        {
                            RegisterRoadEventPrefab(roadEvent);
                        }
                    }
                }

                m_pendingAddressables.Remove(locations[i]); // remove this so we can check when we finish loading
            }
        }

        /// <summary>
        /// Completes loading only when nothing is pending and the label coroutine has ended, so
        /// each completion path (lighting callbacks and both outcomes of the coroutine) can call it
        /// and only the last one to finish has an effect. Tile shapes are built before any deferred
        /// unload runs.
        /// </summary>
        private void TryToFinalizeLoadingAddressables(bool initTileShapes)
        {
            if( m_pendingAddressables.IsEmpty() && m_PreloadCoroutine == null )
            {
                m_finishedLoadingAddressables = true;
                
                if( initTileShapes )
                {
                    InitTileShapes();
                }

                // If UnloadAddressables was called during the load, everything just loaded is
                // released right away and m_finishedLoadingAddressables ends up false again.
                if( m_unloadAddressablesOnceFinished )
                {
                    UnloadAllAddressableLists();
                }
            }
        }

        /// <summary>
        /// Throws for any category other than the four that have a generation data field here.
        /// </summary>
        public RoadEventGenerationData GetRoadEventGenerationData(RoadEventCategory category)
        {
            if (category == RoadEventCategory.OBJECTS)
            {
                return m_objectGenData;
            }
            else if (category == RoadEventCategory.BANTER)
            {
                return m_banterGenData;
            }
            else if (category == RoadEventCategory.AMBUSH)
            {
                return m_ambushGenData;
            }
            else if (category == RoadEventCategory.ROUTE)
            {
                return m_routeGenData;
            }
            else
            {
                throw new Exception("Tried to get roadEventGenerationData for un unsupported Category : " + category.GetName());
            }
        }

        public int GetNumberOfRowsLeftBehind() => m_numberOfRowsLeftBehind;
        public int GetNumberOfRowsInAdvance() => m_numberOfRowsInAdvance;
        public RowSpacingGenerationData GetRowSpacing() => m_rowGenData.GetRowSpacing();

        /// <summary>
        /// Passes the largest per-row node count over all NodeGenData entries to the row data's
        /// GetMaxRowHeight.
        /// </summary>
        public int GetMaxRowHeight()
        {
            int maxNumberOfNodesPerRow = GetMaxNumberOfNodesPerRow();
            return m_rowGenData.GetMaxRowHeight( maxNumberOfNodesPerRow );
        }

        public int GetSkirtToHeavyTileStepRatio() => m_rowGenData.GetSkirtToHeavyTileStepRatio();

        /// <summary>
        /// Returns 0 when there are no NodeGenData entries; for entries allowing 3, 5 and 4 nodes
        /// per row it returns 5.
        /// </summary>
        public int GetMaxNumberOfNodesPerRow()
        {
            int maxNumberOfNodesPerRow = 0;
            foreach( NodeGenData nodeGenData in m_RunLengthNodeGenDatas )
            {
                maxNumberOfNodesPerRow = MathUtils.Max( nodeGenData.GetMaxNumberOfNodesPerRow(), maxNumberOfNodesPerRow );
            }
            return maxNumberOfNodesPerRow;
        }

        /// <summary>
        /// The id is always set to the location's InternalId, but the tile is only added to its
        /// list while m_startedPreload is true, so a load that UnloadAddressables interrupted
        /// leaves the lists empty.
        /// </summary>
        private void RegisterTilePrefab<TileT>(TileT component, string id, List<TileT> tiles) where TileT : Tile
        {
            component.SetId(id);
            
            if( m_startedPreload )
            {    
                tiles.Add(component);
            }
        }

        /// <summary>
        /// A later prefab with the same name replaces the earlier one instead of throwing.
        /// </summary>
        private void RegisterRoadEventPrefab( RoadEventBhv roadEventBhv )
        {
            m_roadEventMap[ roadEventBhv.name ] = roadEventBhv;
        }
    
        /// <summary>
        /// Empties the prefab data and lighting containers, releases the batch handle when it is
        /// valid and, in play mode only, releases each lighting reference; both load flags are
        /// reset so the next load starts from scratch.
        /// </summary>
        private void UnloadAllAddressableLists()
        {
            ClearPrefabData();
                    
            // Release these assets... tile prefabs should have been unloaded in unity as were no longer referenced

            if( m_AddressableLoadingHandle.IsValid() )
            {
                // If we manually load the assets (non reference based) use this
                Addressables.Release( m_AddressableLoadingHandle );
            }

            m_lightingContainers.Clear();
            foreach( AssetReferenceT<EnvironmentLightingContainer> lightingContainer in m_lightingContainerRef )
            {
                if( Application.isPlaying )
                {
                    lightingContainer.ReleaseAsset();
                }
            }
            
            m_finishedLoadingAddressables = false;
            m_unloadAddressablesOnceFinished = false;
        }

        /// <summary>
        /// Builds every lookup the generators read once loading ends. Shapes of each tile type are
        /// collected into hash sets so each distinct GridShapeDescription appears once, then the
        /// shape lists and the prefab lists are sorted with their default comparers. Node prefabs
        /// are grouped by NodeType, and for each type the largest before and after row buffers are
        /// recorded.
        /// </summary>
        private void InitTileShapes()
        {
            HashSet<GridShapeDescription> uniqueRoadShapes       = new HashSet<GridShapeDescription>();
            HashSet<GridShapeDescription> uniqueDecorShapes      = new HashSet<GridShapeDescription>();
            HashSet<GridShapeDescription> uniqueFirstSkirtShapes  = new HashSet<GridShapeDescription>();
            HashSet<GridShapeDescription> uniqueSecondSkirtShapes = new HashSet<GridShapeDescription>();

            // Get unique values for each tile type
            foreach( TileRoadBhv roadTile in m_roadPrefabs )
            {
                uniqueRoadShapes.Add( roadTile.GetShape() );
            }
            
            foreach( TileDecorBhv decorTile in m_decorPrefabs )
            {
                uniqueDecorShapes.Add( decorTile.GetShape() );
            }
            
            foreach( TileSkirtBhv skirtTile in m_firstSkirtPrefabs )
            {
                uniqueFirstSkirtShapes.Add( skirtTile.GetShape() );
            }

            // Alows us to use the first set of skirt pieces in the second set of skirt pieces.  That saves us down the road from creating/managing/updating an extra set of skirt prefabs,
            // if the second set of skirt pieces is just going to mirror what the first set is anyway
            if ( m_useFirstSkirtTilesInSecondSkirt )
            {
                // The first skirt prefabs are appended before the second-skirt shapes are
                // gathered, so shapes used by both sets appear only once in the second shape list.
                m_secondSkirtPrefabs.AddRange( m_firstSkirtPrefabs );
            }

            foreach( TileSkirtBhv skirtTile in m_secondSkirtPrefabs )
            {
                uniqueSecondSkirtShapes.Add( skirtTile.GetShape() );
            }

            // Sort shapes
            m_sortedRoadShapeConfigurations = uniqueRoadShapes.ToList();
            m_sortedRoadShapeConfigurations.Sort();
            m_roadPrefabs.Sort();

            m_sortedDecorShapeConfigurations = uniqueDecorShapes.ToList();
            m_sortedDecorShapeConfigurations.Sort();
            m_decorPrefabs.Sort();

            m_sortedFirstSkirtShapeConfigurations = uniqueFirstSkirtShapes.ToList();
            m_sortedFirstSkirtShapeConfigurations.Sort();
            m_firstSkirtPrefabs.Sort();
            
            m_sortedSecondSkirtShapeConfigurations = uniqueSecondSkirtShapes.ToList();
            m_sortedSecondSkirtShapeConfigurations.Sort();
            m_secondSkirtPrefabs.Sort();
            
            // Tile Map for nodes... would be much easier if we had C# Dictionaries in the editor
            
            m_tilePrefabMap.Clear();

            //Create cached lookups that require us to iterate through our nodes
            //This way when GenerateTiles are called, We dont have to do this
            int numberOfNodeTypes = NodeType.SIZE.EnumValue;
            // Each type starts at 1, so a type with no prefabs, or only prefabs asking for less,
            // still reports a buffer of 1.
            m_requiredAfterRowBuffer = ListUtils.Create<int>( numberOfNodeTypes, 1 );
            m_requiredBeforeRowBuffer = ListUtils.Create<int>( numberOfNodeTypes, 1 );

            for(int i = 0; i < numberOfNodeTypes; i++ )
            {
                m_tilePrefabMap.Add( new List<TileNodeBhv>() );
            }
            foreach( TileNodeBhv tilePrefab in m_nodePrefabs )
            {
                NodeType nodeType = tilePrefab.GetNodeType();
                m_tilePrefabMap[ nodeType.EnumValue ]
                    .Add( tilePrefab );

                // Keeps the largest buffer per type: prefabs of one type needing after-buffers of
                // 0, 3 and 2 leave an entry of 3.
                m_requiredAfterRowBuffer[ nodeType.EnumValue ] = Mathf.Max( tilePrefab.GetRequiredAfterRowBuffer(), m_requiredAfterRowBuffer[ nodeType.EnumValue ] );
                m_requiredBeforeRowBuffer[ nodeType.EnumValue ] = Mathf.Max( tilePrefab.GetRequiredBeforeRowBuffer(), m_requiredBeforeRowBuffer[ nodeType.EnumValue ] );
            }

            m_initializedTileShapes = true;
        }

        public CustomShape GetActiveStageCoachShape()
        {
            return m_stageCoachActiveShape;
        }
    
        /// <summary>
        /// Returns null for any type other than DRIVING and EXECUTE_NODE.
        /// </summary>
        public CustomShape GetActiveShape( ActiveShapeType activeShapeType)
        {
            CustomShape activeShape = null;

            if( activeShapeType == ActiveShapeType.DRIVING )
            {
                activeShape = m_drivingActiveShape;
            }
            else if( activeShapeType == ActiveShapeType.EXECUTE_NODE )
            {
                activeShape = m_executeNodeActiveShape;
            }

            return activeShape;
        }
        
        /// <summary>
        /// Returns 0 for any type other than DRIVING and EXECUTE_NODE, the same types for which
        /// GetActiveShape gives null.
        /// </summary>
        public float GetActiveShapeOffset( ActiveShapeType activeShapeType)
        {
            float activeShapeOffset = 0.0f;
            
            if( activeShapeType == ActiveShapeType.DRIVING )
            {
                activeShapeOffset = m_drivingActiveShapeOffset;
            }
            else if( activeShapeType == ActiveShapeType.EXECUTE_NODE )
            {
                activeShapeOffset = m_executeNodeActiveShapeOffset;
            }

            return activeShapeOffset;
        }

        public bool HasPendingAddressables() => m_pendingAddressables.Count > 0;

        public bool HasStartedPreloading() => m_startedPreload;

        /// <summary>
        /// All three flags must hold: preloading started and not since unloaded, every pending load
        /// finished, and tile shapes built at least once.
        /// </summary>
        public bool IsLoaded()
        {
            return m_startedPreload && m_finishedLoadingAddressables && m_initializedTileShapes;
        }

        public int GetPendingAddressablesLeft() => m_pendingAddressables.Count;

        /// <summary>
        /// In play mode progress comes only from the batch prefab handle, which is not valid until
        /// the coroutine has reached its load, so lighting loads are not counted. Outside play mode
        /// the result is simply 0 or 1 depending on IsLoaded.
        /// </summary>
        public float GetLoadedRatio()
        {
            if( Application.isPlaying )
            {
                if( !m_AddressableLoadingHandle.IsValid() )
                {
                    return 0f;
                }
            
                return m_AddressableLoadingHandle.PercentComplete;
            }
            else
            {
                if( !IsLoaded() )
                {
                    return 0f;
                }

                return 1f;
            }
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileNodeBhv> GetNodeTilePrefabs()
        {
            return m_nodePrefabs;
        }

        /// <summary>
        /// Indexes the node lookup by the type's EnumValue, which only has entries after
        /// InitTileShapes; after UnloadAddressables the lookup is empty again.
        /// </summary>
        [NotNull, ItemNotNull]
        public IReadOnlyList<TileNodeBhv> GetNodeTilePrefabs( NodeType nodeType)
        {
            return m_tilePrefabMap[nodeType.EnumValue];
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileRoadBhv> GetRoadTilePrefabs()
        {
            return m_roadPrefabs;
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileDecorBhv> GetDecorTilePrefabs()
        {
            return m_decorPrefabs;
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileSkirtBhv> GetFirstSkirtTilePrefabs()
        {
            return m_firstSkirtPrefabs;
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileSkirtBhv> GetSecondSkirtTilePrefabs()
        {
            return m_secondSkirtPrefabs;
        }

        /// <summary>
        /// Returns the dictionary's live value collection, which ClearPrefabData empties on the
        /// next reload or unload.
        /// </summary>
        public IReadOnlyCollection<RoadEventBhv> GetRoadEventPrefabs()
        {
            return m_roadEventMap.Values;
        }

        /// <summary>
        /// Reads the per-type buffers built in InitTileShapes; before tile shapes are built the
        /// list is null and this throws.
        /// </summary>
        public int GetRequiredAfterRowBuffer( NodeType type )
        {
            return m_requiredAfterRowBuffer[type.EnumValue];
        }

        public int GetRequiredBeforeRowBuffer( NodeType type )
        {
            return m_requiredBeforeRowBuffer[type.EnumValue];
        }

        /// <summary>
        /// Chooses a node prefab and instantiates its whole top-level hierarchy into the driving
        /// scene, returning the TileNodeBhv inside the copy. A MapGenerationOverridesMgr override
        /// wins when it targets this node type; otherwise a non-null nodeSubType selects a prefab
        /// of the type with that subtype; when neither gives a prefab, one is drawn from the type's
        /// prefabs through a randomized index order.
        /// </summary>
        public TileNodeBhv CreateNodeTile(NodeType type, string nodeSubType, IRandomIdentifierContainer randomIdentifier)
        {
            // get all possible nodes of this node type
            // we need to instantiate one, and stick it into tracking.

            if( TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue() )
            {
                ProfilerUtils.Start("Create Node", "Create Tiles");
            }

            TileNodeBhv selectedNodeTilePrefab = null;

            if( Singleton<MapGenerationOverridesMgr>.Instance.HasSpecificTileNodeOverride()
                && Singleton<MapGenerationOverridesMgr>.Instance.GetSpecificTileNodeOverrideNodeType() == type )
            {
                selectedNodeTilePrefab = Singleton<MapGenerationOverridesMgr>.Instance.GetSpecificTileNode();
            }
            else if ( nodeSubType != null )
            {
                // Prefabs are scanned in their order in the node lookup, so when several share a
                // subtype the earliest one in the lookup is always chosen.
                foreach( TileNodeBhv nodeTile in GetNodeTilePrefabs( type ) )
                {
                    if( nodeTile.GetNodeSubType() == nodeSubType  )
                    {
                        selectedNodeTilePrefab = nodeTile;
                        break;
                    }
                }
            }

            // The type's prefab list must hold at least one prefab here, since the Instantiate
            // below needs a prefab to copy.
            if( selectedNodeTilePrefab == null )
            {
                selectedNodeTilePrefab = null;

                List<TileNodeBhv> nodeTileSubList = m_tilePrefabMap[ type.EnumValue ];
            
                // Randomize order so we test shapes in free order
                RandomUtils.RandomizedOrderInto( m_tilePrefabMap[ type.EnumValue ].Count
                                                    , randomIdentifier
                                                    , m_tempRandomizedIndices );
                foreach( int randomizedIndex in m_tempRandomizedIndices )
                {
                    selectedNodeTilePrefab = nodeTileSubList[ randomizedIndex ];
                }
            }

            // GetTopParent is used so the entire prefab hierarchy is copied, not just the object
            // carrying TileNodeBhv.
            GameObject tileTopParent = UnityEngine.Object.Instantiate( selectedNodeTilePrefab.gameObject.GetTopParent() );
            // When generation runs while another scene is active, the new objects are moved into
            // the driving scene; CreateRoadEvent does the same.
            if ( !GameModeType.DRIVING.IsActiveScene() )
            {
                SceneManager.MoveGameObjectToScene( tileTopParent, GameModeType.DRIVING.GetScene() );	
            }

            if( TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue() )
            {
                ProfilerUtils.Stop("Create Node");
            }

            // The search includes inactive children.
            return tileTopParent.GetComponentInChildren<TileNodeBhv>(true);
        }

        /// <summary>
        /// Picks a prefab of the type from the same random source but instantiates nothing and
        /// ignores overrides and subtypes.
        /// </summary>
        public TileNodeBhv SimulateCreateNodeTile(NodeType type, IRandomIdentifierContainer randomIdentifier)
        {
            return m_tilePrefabMap[ type.EnumValue ].GetRandomValue( randomIdentifier );
        }

        /// <summary>
        /// Checking the lookup's count first makes this return false before InitTileShapes has run,
        /// instead of indexing an empty list.
        /// </summary>
        public bool HasTileForNode_CallInEditorModeOnly( NodeType type )
        {
            return m_tilePrefabMap.Count > 0 
                    && m_tilePrefabMap[ type.EnumValue ].Count > 0;
        }

        public BiomeType GetBiomeType() => (BiomeType)m_type;

        public AssetReferenceSprite GetChoiceSprite() => m_choiceSpriteRef;

        public AssetReferenceSprite GetChoiceFrameSprite() => m_choiceFrameSpriteRef;

        public Sprite GetMinimapSprite() => m_minimapSprite;

        public string GetEmptyMinimapKey() => m_emptyMinimapLocString;

        public Sprite GetMinimapArt() => m_minimapPerimeterArt;

        public Sprite GetInnBiomeBGArt() => m_innBiomeBGArt;

        /// <summary>
        /// Wraps the seed around the container count: with 3 containers a seed of 7 selects index
        /// 1. The seed must be non-negative and at least one container loaded, since C# % keeps the
        /// seed's sign and a count of 0 divides by zero.
        /// </summary>
        public IEnvironmentEffectContainer GetLighting(int seed)
        {
            return m_lightingContainers[seed % m_lightingContainers.Count];
        }

        /// <summary>
        /// Draws from RandomContainer.UpTo with the loaded container count as the bound, giving a
        /// value that can be passed to GetLighting.
        /// </summary>
        public int RollLightingIndex( IRandomIdentifierContainer randomId )
        {
            return RandomContainer.UpTo( randomId, m_lightingContainers.Count );
        }

        public WeatherDefinition[] GetWeatherDefinitions() => m_weatherDefs;

        /// <summary>
        /// Returns the same list as GetRoadTilePrefabs; the skirt and decor variants below likewise
        /// return the plain prefab lists, which only hold their sorted order after InitTileShapes.
        /// </summary>
        [NotNull, ItemNotNull]
        public IReadOnlyList<TileRoadBhv> GetOrderedRoadTiles()
        {
            return m_roadPrefabs;
        }

        /// <summary>
        /// Distinct road shapes in sorted order, null until the first InitTileShapes.
        /// </summary>
        public IReadOnlyList<GridShapeDescription> GetOrderedRoadGridShapeDescriptions()
        {
            return m_sortedRoadShapeConfigurations;
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileDecorBhv> GetOrderedDecorTiles()
        {
            return m_decorPrefabs;
        }

        public IReadOnlyList<GridShapeDescription> GetOrderedDecorGridShapeDescriptions()
        {
            return m_sortedDecorShapeConfigurations;
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<TileSkirtBhv> GetOrderedSkirt1Tiles()
        {
            return m_firstSkirtPrefabs;
        }

        public IReadOnlyList<GridShapeDescription> GetOrderedSkirt1GridShapeDescriptions()
        {
            return m_sortedFirstSkirtShapeConfigurations;
        }
        [NotNull, ItemNotNull]
        public IReadOnlyList<TileSkirtBhv> GetOrderedSkirt2Tiles()
        {
            return m_secondSkirtPrefabs;
        }

        public IReadOnlyList<GridShapeDescription> GetOrderedSkirt2GridShapeDescriptions()
        {
            return m_sortedSecondSkirtShapeConfigurations;
        }

        public int GetNumberOfAdditionalDecorPasses() => m_additionalDecorPasses;

        public int GetNumberOfAdditionalFirstSkirtPasses() => m_additionalFirstSkirtPasses;

        public int GetNumberOfAdditionalSecondSkirtPasses() => m_additionalSecondSkirtPasses;

        /// <summary>
        /// Returns null when no event is rolled or its prefab is missing. The biome's definition is
        /// fetched from the library by the biome type's name, ROUTE links reuse their route's id,
        /// and every other category rolls an id through RoadEventCalculation; that id must match a
        /// prefab name in m_roadEventMap.
        /// </summary>
        [CanBeNull]
        public GameObject TryCreateRoadEvent(RoadEventCategory category, NodeLink nodeLink, RoadPointInfo spawnPoint, IRandomIdentifierContainer randomIdentifier)
        {
            // find road events from our BiomeDefinition library
            BiomeDefinition biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>
                    .Instance.GetLibraryElement( GetBiomeType().GetName() );

            GameObject roadEventObj = null;

            m_roadEventResult.Clear();

            if( category == RoadEventCategory.ROUTE )
            {
                m_roadEventResult.Add( nodeLink.Route.m_Id ); // Routes have 1 RoadEvent 
            }
            else
            {
                RoadEventDefinition roadEventDefinition = RoadEventCalculation.RollRoadEvent( biomeDef, category, randomIdentifier );
                if(  roadEventDefinition != null )
                {
                    m_roadEventResult.Add( roadEventDefinition.m_Id );
                }
            }
            
            if( m_roadEventResult.Count > 0 )
            {
                // if there is an event, find the road event of the same name from the map,
                // and instantiate it
                if ( m_roadEventMap.TryGetValue(m_roadEventResult.First(), out RoadEventBhv roadEventBhv))
                {
                    // A key present with a null value logs a not-loaded error instead of
                    // instantiating.
                    if (roadEventBhv != null)
                    {
                        roadEventObj = CreateRoadEvent( category, m_roadEventResult.First(), roadEventBhv, nodeLink, spawnPoint, randomIdentifier );
                    }
                    else
                    {
                        Debug.LogError($"Road Event {m_roadEventResult.First()} not finished loaded.");
                    }
                }
                else
                {
                    Debug.LogError($"Couldn't find the road event called {m_roadEventResult.First()} in {m_type.GetName()}");
                }
            }

            return roadEventObj;
        }

        /// <summary>
        /// Places, orients and initializes one copy of the road-event prefab at the spawn point,
        /// then moves it into the driving scene when another scene is active.
        /// </summary>
        private GameObject CreateRoadEvent(RoadEventCategory roadEventCategory, string roadEventId, RoadEventBhv sourceRoadEventBhv, NodeLink nodeLink, RoadPointInfo spawnPoint, IRandomIdentifierContainer randomIdentifier )
        {
            if( TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue() )
            {
                ProfilerUtils.Start("Create Road Event", "Create Tiles");
            }

            // position
            Vector3 spawnPos = spawnPoint.m_pos;
            Vector3 routeTangeant = spawnPoint.m_tangeant;
            Vector3 routeTangeantPerp = routeTangeant.PerpToUp();

            float offsetRatio = sourceRoadEventBhv.RollSpawnLocationOffsetRatio( randomIdentifier );
            // The rolled ratio is scaled by half the road width along the perpendicular of the
            // tangent: 0 keeps the event on the spawn point, 0.5 moves it a quarter of ROAD_SIZE
            // to one side and -0.5 the same distance to the other.
            spawnPos += offsetRatio * GameConstants.ROAD_SIZE * routeTangeantPerp * 0.5f;
            
            GameObject roadEventObject = UnityEngine.Object.Instantiate( sourceRoadEventBhv.gameObject, spawnPos, Quaternion.identity );
            
            // The copy's scale is multiplied by TILE_SCALE and its rotation then set to face along
            // the route tangent; the position given to Instantiate is kept.
            roadEventObject.transform.localScale *= GameConstants.TILE_SCALE;
            
            roadEventObject.transform.rotation = Quaternion.LookRotation( routeTangeant );

            RoadEventBhv spawnedRoadEventBhv = roadEventObject.GetComponentInChildren<RoadEventBhv>();
            if( spawnedRoadEventBhv != null )
            {
                // Init only runs when a RoadEventBhv is found in the copy, giving it the category,
                // id and node link it was spawned for.
                spawnedRoadEventBhv.Init( roadEventCategory, roadEventId, nodeLink );
            }
            
            if ( !GameModeType.DRIVING.IsActiveScene() )
            {
                SceneManager.MoveGameObjectToScene( roadEventObject, GameModeType.DRIVING.GetScene()  );	
            }

            if( TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue() )
            {
                ProfilerUtils.Stop("Create Road Event");
            }

            return roadEventObject;
        }

        /// <summary>
        /// Changes middleNodeTypes in place by swapping types between locations; no node is added
        /// or removed, so the count of each type over the grid stays the same. Nothing happens when
        /// nodeReq has no requirement. Every path through middleRowScaffolds is built, the two
        /// whose count of the required type is nearest to m_qty are popped, and
        /// RollGoalConformingNodeLocations picks the locations along them that should hold that
        /// type.
        /// </summary>
        public void ApplyGoalRestrictions(BiomeNodeRequirement nodeReq, List<List<NodeType>> middleNodeTypes, IReadOnlyList<BiomeRowScaffold> middleRowScaffolds, IRandomIdentifierContainer randomId)
        {
            if (nodeReq.HasRequirement())
            {
                List<BiomeGoalPath> allPaths = CreateAllPaths(middleRowScaffolds);
                
                // Paths are ranked by how far their count of the required type is from m_qty. With
                // m_qty 2 and paths counting 0, 2, 3 and 5, the gaps are 2, 0, 1 and 3, so the
                // path counting 2 is popped here and the one counting 3 is popped next.
                BiomeGoalPath closestPath = allPaths.PopRandomOfBestValues(randomId, (biomeGoalPathA, biomeGoalPathB) =>
                {
                    int aClosenessToQty = Mathf.Abs(nodeReq.m_qty - biomeGoalPathA.GetNodeTypeCount(middleNodeTypes, nodeReq.m_nodeType));
                    int bClosenessToQty = Mathf.Abs(nodeReq.m_qty - biomeGoalPathB.GetNodeTypeCount(middleNodeTypes, nodeReq.m_nodeType));
                    
                    return aClosenessToQty - bClosenessToQty; // compare for smallest
                });
                // This comparer is the same as the first one, so it pops a path with the next
                // smallest gap from m_qty. It is picked from the paths that are left after the
                // closest one was removed.
                BiomeGoalPath secondClosestPath = allPaths.PopRandomOfBestValues( randomId, 
                                                                                (biomeGoalPathA, biomeGoalPathB) =>
                                                                                {
                                                                                    int aClosenessToQty = Mathf.Abs(nodeReq.m_qty - biomeGoalPathA.GetNodeTypeCount(middleNodeTypes, nodeReq.m_nodeType));
                                                                                    int bClosenessToQty = Mathf.Abs(nodeReq.m_qty - biomeGoalPathB.GetNodeTypeCount(middleNodeTypes, nodeReq.m_nodeType));

                                                                                    return aClosenessToQty - bClosenessToQty;
                                                                                });
                
                List<NodeLocation> goalConformingNodeLocations = closestPath.RollGoalConformingNodeLocations(nodeReq.m_qty, secondClosestPath, randomId );

                List<NodeLocation> nodeLocationsOfGoalType, nodeLocationsNotOfGoalType;
                // Splits every location of the grid into those holding the required type and all
                // others.
                ExtractNodeLocationsOfType(middleNodeTypes, nodeReq.m_nodeType, out nodeLocationsOfGoalType, out nodeLocationsNotOfGoalType);

                List<NodeLocation> offPathGoalNodes = new List<NodeLocation>();
                List<NodeLocation> offPathNonGoalNodes = new List<NodeLocation>();
                
                // Required-type locations on either chosen path go to offPathGoalNodes and the
                // rest to offPathNonGoalNodes; in the next loop, other-type locations on a chosen
                // path go to inPathGoalNodes and those off both paths to inPathNonGoalNodes.
                foreach (NodeLocation nodeLocationOfGoalType in nodeLocationsOfGoalType)
                {
                    if (closestPath.Contains(nodeLocationOfGoalType) || secondClosestPath.Contains(nodeLocationOfGoalType))
                    {
                        offPathGoalNodes.Add(nodeLocationOfGoalType);
                    }
                    else
                    {
                        offPathNonGoalNodes.Add(nodeLocationOfGoalType);
                    }
                }

                List<NodeLocation> inPathGoalNodes = new List<NodeLocation>();
                List<NodeLocation> inPathNonGoalNodes = new List<NodeLocation>();

                foreach (NodeLocation nodeLocationWithNonGoalType in nodeLocationsNotOfGoalType)
                {
                    if (closestPath.Contains(nodeLocationWithNonGoalType) || secondClosestPath.Contains(nodeLocationWithNonGoalType))
                    {
                        inPathGoalNodes.Add(nodeLocationWithNonGoalType);
                    }
                    else
                    {
                        inPathNonGoalNodes.Add(nodeLocationWithNonGoalType);
                    }
                }

                // The reshuffle only runs when at least one location of another type lies off both
                // chosen paths.
                if (inPathNonGoalNodes.Count > 0)
                {
                    // Swap in path goals with out of path non Goals
                    while (offPathGoalNodes.Count > goalConformingNodeLocations.Count)
                    {
                        if (inPathNonGoalNodes.Count > 0)
                        {
                            // find a randomish non goal node that is closer to the current status
                            NodeLocation nodeLocationOfGoalType = offPathGoalNodes.PopRandomValue(randomId);
                            NodeLocation inPathNonGoalNode = GetRandomCloseNodeOfNonGoalType(nodeLocationOfGoalType, middleNodeTypes, nodeReq, inPathNonGoalNodes, randomId);

                            offPathGoalNodes.Remove(nodeLocationOfGoalType);
                            offPathNonGoalNodes.Add(nodeLocationOfGoalType);

                            inPathGoalNodes.Add(inPathNonGoalNode);
                            offPathNonGoalNodes.Remove(inPathNonGoalNode);

                            SwapNodeTypes(nodeLocationOfGoalType, inPathNonGoalNode, middleNodeTypes);
                        }
                        else
                        {
                            Debug.LogWarning($"Biome Goal Restrictions : Generating with too many nodes of type {nodeReq.m_nodeType.GetName()} to restrict the successful path to only the required amount");
                            break;
                        }
                    }

                    // Goal nodes that are already on a goal conforming location need no swap
                    int currentGoalNodeCount = offPathGoalNodes.Count;
                    int goalNodeIndex = 0;

                    // Removes each goal node that already stands on a conforming location,
                    // together with that location, so neither needs a swap. The index advances
                    // only when no match is found, while each removal lowers currentGoalNodeCount.
                    while (goalNodeIndex < currentGoalNodeCount)
                    {
                        NodeLocation onPathGoalNode = offPathGoalNodes[goalNodeIndex];

                        int pathIndex = goalConformingNodeLocations.IndexOf(onPathGoalNode);
                        if (pathIndex >= 0)
                        {
                            offPathGoalNodes.RemoveAtWithLastSwap(goalNodeIndex);
                            goalConformingNodeLocations.RemoveAtWithLastSwap(pathIndex);
                            currentGoalNodeCount--;
                        }
                        else
                        {
                            goalNodeIndex++;
                        }
                    }

                    // Each remaining required-type location on the paths trades its type with a
                    // random conforming location still unmatched, moving the required type onto a
                    // location the goal roll chose.
                    while (offPathGoalNodes.Count > 0)
                    {
                        NodeLocation nodeLocationOfGoalType = offPathGoalNodes.Pop();
                        NodeLocation goalConformingNode = goalConformingNodeLocations.PopRandomValueWithLastSwap(randomId);
                        SwapNodeTypes(nodeLocationOfGoalType, goalConformingNode, middleNodeTypes);
                    }

                    // Conforming locations left after those swaps each trade types with a random
                    // entry of offPathNonGoalNodes; once that list runs out an error is logged for
                    // every remaining location.
                    foreach (NodeLocation nodeNeedsGoalNode in goalConformingNodeLocations)
                    {
                        if (offPathNonGoalNodes.Count > 0)
                        {
                            NodeLocation offPathNonGoalNode = offPathNonGoalNodes.PopRandomValueWithLastSwap(randomId);
                            SwapNodeTypes(nodeNeedsGoalNode, offPathNonGoalNode, middleNodeTypes);
                        }
                        else
                        {
                            Debug.LogError($"Biome Goal Restrictions : Have no off path goal nodes left for needed node type {nodeReq.m_nodeType}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ranks candidates so that locations already holding the required type come last and,
        /// among the rest, those nearest nodeToMoveOut by NodeLocation.Distance come first; one of
        /// the best-ranked entries is returned, picked with randomId.
        /// </summary>
        private NodeLocation GetRandomCloseNodeOfNonGoalType(NodeLocation nodeToMoveOut, List<List<NodeType>> nodeTypes, BiomeNodeRequirement nodeReq, List<NodeLocation> offPathNonGoalNodes, IRandomIdentifierContainer randomId)
        {
            NodeLocation offPathNonGoalNode = offPathNonGoalNodes.GetRandomOfBestValues(randomId, (lhs, rhs) =>
            {
                NodeType lhsNodeType = nodeTypes[lhs.m_row][lhs.m_nodeIndex];
                NodeType rhsNodeType = nodeTypes[rhs.m_row][rhs.m_nodeIndex];

                if (lhsNodeType == nodeReq.m_nodeType)
                {
                    if (rhsNodeType == lhsNodeType)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (rhsNodeType == nodeReq.m_nodeType)
                {
                    return -1;
                }

                return nodeToMoveOut.Distance(lhs, 0, 1) - nodeToMoveOut.Distance(rhs, 0, 1);
            });

            return offPathNonGoalNode;
        }

        /// <summary>
        /// Exchanges the types held at two grid locations, indexed by row and then by node index
        /// within the row.
        /// </summary>
        private void SwapNodeTypes(NodeLocation lhs, NodeLocation rhs, List<List<NodeType>> nodeTypes)
        {
            NodeType offPathNonGoalNodeType = nodeTypes[lhs.m_row][lhs.m_nodeIndex];
            nodeTypes[lhs.m_row][lhs.m_nodeIndex] = nodeTypes[rhs.m_row][rhs.m_nodeIndex];
            nodeTypes[rhs.m_row][rhs.m_nodeIndex] = offPathNonGoalNodeType;
        }

        /// <summary>
        /// Scans the grid row by row and puts every location in exactly one of the two new lists.
        /// For rows [[A, B], [B]] and type B the goal list gets (0,1) and (1,0) and the other list
        /// gets (0,0).
        /// </summary>
        public void ExtractNodeLocationsOfType(List<List<NodeType>> nodeTypes, NodeType type, out List<NodeLocation> returnGoalNodeLocations, out List<NodeLocation> returnNonGoalNodeLocations)
        {
            returnGoalNodeLocations = new List<NodeLocation>();
            returnNonGoalNodeLocations = new List<NodeLocation>();

            for (int rowIndex = 0, sizeLength = nodeTypes.Count; rowIndex < sizeLength; rowIndex++)
            {
                List<NodeType> middleNodes = nodeTypes[rowIndex];
                for (int nodeIndex = 0, middleNodesLength = middleNodes.Count; nodeIndex < middleNodesLength; nodeIndex++)
                {
                    if (middleNodes[nodeIndex] == type)
                    {
                        returnGoalNodeLocations.Add(new NodeLocation(rowIndex, nodeIndex));
                    }
                    else
                    {
                        returnNonGoalNodeLocations.Add(new NodeLocation(rowIndex, nodeIndex));
                    }
                }
            }
        }
        
        /// <summary>
        /// Enumerates, depth first, every path that runs from the first row to the last by
        /// following node links. Each path records one node index per row: the start index of a
        /// first-row link, then the end index of the link taken into each following row. With two
        /// rows, where row 0 has links 0→0 and 0→1 and row 1 has one link from node 0 and two from
        /// node 1, the paths are [0,0], [0,1] and [0,1]. rowScaffolds needs at least one row, since
        /// row 0 is read directly.
        /// </summary>
        public List<BiomeGoalPath> CreateAllPaths( IReadOnlyList<BiomeRowScaffold> rowScaffolds )
        {
            List<BiomeGoalPath> retList = new List<BiomeGoalPath>();
            
            // Scratch list of one node index per row, overwritten as the recursion moves down and
            // back up.
            List<int> pathIndicesCache = ListUtils.Create( rowScaffolds.Count, -1 );

            // Start a path from every link of the first row
            foreach( NodeLink nodeLink in rowScaffolds[0].GetNodeLinks() )
            {
                pathIndicesCache[0] = nodeLink.m_startIndex;
                CreateAllPaths( rowScaffolds, 
                    nodeLink.m_endIndex, 
                    pathIndicesCache, 
                    1, 
                    retList);
            }
            
            return retList;
        }

        /// <summary>
        /// Records nodeIndex for rowIndex, then recurses once for each link of that row that starts
        /// at nodeIndex. A node with no outgoing link in its row ends the branch without adding a
        /// path.
        /// </summary>
        private void CreateAllPaths(IReadOnlyList<BiomeRowScaffold> rowScaffolds, 
            int nodeIndex, 
            List<int> pathIndicesCache,
            int rowIndex,
            List<BiomeGoalPath> outPaths )
        {
            // Every row has a recorded index once rowIndex reaches the row count, so the cache is
            // turned into a path.
            if( rowScaffolds.Count == rowIndex )
            {
                BiomeGoalPath path = new BiomeGoalPath( pathIndicesCache );

                // no need to clear previous path, we will always overwite the same values
                // the ones really big then small would have been over written... no issues

                outPaths.Add( path );
            }
            else
            {
                int nextIndex = rowIndex + 1;
                pathIndicesCache[rowIndex] = nodeIndex;

                IReadOnlyList<NodeLink> nodeLinks = rowScaffolds[rowIndex].GetNodeLinks();
                int lengthI = nodeLinks.Count;
                int indexOfNextNodeIndex = 0;
                // Finds the first link starting at nodeIndex; links are then followed only while
                // the start index stays the same, so a row's links are expected to be grouped by
                // start index, as a list sorted by start index would be.
                for( ; indexOfNextNodeIndex < lengthI; indexOfNextNodeIndex++ )
                {
                    if( nodeLinks[indexOfNextNodeIndex].m_startIndex == nodeIndex )
                    {
                        break;
                    }
                }
                // Follow every link that starts at this node, until the first one that does not
                for( ; indexOfNextNodeIndex < lengthI; indexOfNextNodeIndex++ )
                {
                    NodeLink currNodeLink = nodeLinks[indexOfNextNodeIndex];
                    if( currNodeLink.m_startIndex != nodeIndex )
                    {
                        break;
                    }

                    CreateAllPaths( rowScaffolds, 
                        currNodeLink.m_endIndex, 
                        pathIndicesCache, 
                        nextIndex, 
                        outPaths);
                }
            } 
        }

        /// <summary>
        /// Orders biomes by their SelectionBiomeType; o must not be null since its field is read
        /// directly.
        /// </summary>
        public int CompareTo(BiomeData o) => m_type.CompareTo( o.m_type );

        public void ValidateLighting()
        {
            foreach( AssetReferenceT<EnvironmentLightingContainer> lightingRef in m_lightingContainerRef )
            {
            }
        }

        public void ValidateRoads()
        {
        }

        /// <summary>
        /// Returns the entry at index runLength, or the last entry when runLength is past the end
        /// or negative, since the loop then runs out without breaking. With 3 entries, runLength 1
        /// gives entry 1 and runLength 5 gives entry 2; an empty list gives null.
        /// </summary>
        public NodeGenData GetRunLengthNodeGenData( int runLength )
        {
            NodeGenData currentRunLength = null;
            for( int i = 0, length = m_RunLengthNodeGenDatas.Count; i < length; i++ )
            {
                // Loop to last entry if we go over the last one listed
                currentRunLength = m_RunLengthNodeGenDatas[ i ];

                if( i == runLength )
                {
                    break;
                }
            }
            
            return currentRunLength;
        }

        public IReadOnlyList<BiomeRowSetConfiguration> GetRowSetConfigurations() => m_rowSetConfigurations;

        public AssetReference GetEmbarkScene() => m_embarkScene;
    }
}
