/*
 * Tracks which road material is active and broadcasts each change. Trigger areas report enters and
 * exits through override events. Each enter appends an entry keyed by the area's instance id, and
 * each exit removes that area's entry. The most recently entered remaining entry wins, falling
 * back to the loaded biome's configured default when none remain. Override changes, a game over,
 * entering driving, and leaving the main menu or inn for driving or combat all lead to an
 * EventRoadMaterialChanged. The event carries the material and whether no override is active.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map {
    public class RoadMaterialMgr : SingletonMonoBehaviour<RoadMaterialMgr>, IGameModeEnterStart, IGameModeExitComplete {
        [Serializable]
        public class BiomeDefault {
            public SelectionBiomeType m_biomeType;
            public SelectionRoadMaterialType m_roadMaterialType;
        }

        [SerializeField]
        [Tooltip("The default road material for each biome when there is no active override for a section of road.")]
        private BiomeDefault[] m_biomeDefaults;

        // last item is most recently entered
        private List<OverrideEntry> m_activeOverrides;

        /// <summary>
        /// Created before the listeners are added, because the handlers and GetActiveRoadMaterial
        /// read it.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();

            m_activeOverrides = new List<OverrideEntry>();

            AddListeners();
        }

        protected override void DoShutdown() {
            RemoveListeners();

            base.DoShutdown();
        }

        private void AddListeners() {
            EventManager.AddListener<Game.Events.EventGameOver>(HandleEventGameOver, false, -1000);

            EventManager.AddListener<EventRoadMaterialOverrideChanged>(HandleEventRoadMaterialOverrideChanged, false, -1000);
        }

        private void RemoveListeners() {
            EventManager.RemoveListener<Game.Events.EventGameOver>(HandleEventGameOver);

            EventManager.RemoveListener<EventRoadMaterialOverrideChanged>(HandleEventRoadMaterialOverrideChanged);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad) {
            if (enteringGameMode == GameModeType.DRIVING) {
                // send event with active road material (state invalid from main menu)
                EventRoadMaterialChanged.Trigger(GetActiveRoadMaterial(), m_activeOverrides.IsEmpty());
            }
        }

        /// <summary>
        /// Only leaving the main menu or the inn for driving or combat clears the list; leaving
        /// other modes keeps it.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode) {
            if (exitingGameMode == GameModeType.MAIN_MENU || exitingGameMode == GameModeType.INN) {
                GameModeType nextMode = Singleton<GameModeMgr>.Instance.GetNextMode();
                // combat and driving transition map, so the road material is overridden during that period before we get into driving and can trigger appropriately
                if (nextMode == GameModeType.DRIVING || nextMode == GameModeType.COMBAT) {
                    // reset state (because we won't have received a last road material exited yet)
                    ClearRoadMaterialState();
                }
            }
        }

        private void HandleEventGameOver(Game.Events.EventGameOver evt) {
            // reset state for new playthrough
            ClearRoadMaterialState();
        }

        /// <summary>
        /// Example: enter A (mud), then B (wood), and wood is active. Leaving A first removes only
        /// A's entry, so wood stays. Leaving B then empties the list, and the biome default is sent
        /// with the flag true.
        /// </summary>
        private void HandleEventRoadMaterialOverrideChanged(EventRoadMaterialOverrideChanged evt) {
            RoadMaterialType activeMaterialType = null;
            if (evt.m_isEnter) {
                // add new road material type to end of list
                activeMaterialType = evt.m_type;
                m_activeOverrides.Add(new OverrideEntry(evt.m_gameObjectGuid, activeMaterialType));
            } else {
                // An exit with no entries at all only logs a warning; the current material is
                // still re-sent below.
                if (m_activeOverrides.Count > 0) {
                    // remove road material type
                    int index = m_activeOverrides.FindIndex(entry => entry.m_gameObjectGuid == evt.m_gameObjectGuid);
                    // Removal matches the instance id, not the material, so areas sharing a
                    // material are told apart. If one area has several entries, the earliest one
                    // goes.
                    if (index >= 0) {
                        m_activeOverrides.RemoveAt(index);
                    } else {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't find " + nameof(RoadMaterialType) + " \"" + evt.m_type + "\" to remove.", gameObject);
                    }
                } else {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Expected there to be at least one road material override to remove.", gameObject);
                }

                // if there's an override left, use it
                activeMaterialType = GetActiveRoadMaterial();
            }

            // Sent on both enter and exit, so listeners get an event even when the active material
            // did not change, as when a non-latest area is left.
            EventRoadMaterialChanged.Trigger(activeMaterialType, m_activeOverrides.IsEmpty());
        }

        private BiomeDefault GetBiomeDefault(BiomeType biomeType) {
            // Picks the first configured entry whose biome selection equals the requested biome.
            int index = Array.FindIndex(m_biomeDefaults, def => def.m_biomeType.GetSelection() == biomeType);
            if (index < 0) {
                // this should only occur in the debug/test scene
                return null;
            }

            return m_biomeDefaults[index];
        }

        /// <summary>
        /// Returns null when no override is active and the biome has no configured default; that
        /// case also logs an error.
        /// </summary>
        public RoadMaterialType GetActiveRoadMaterial() {
            RoadMaterialType materialType = null;

            // check for active override, otherwise biome default
            if (m_activeOverrides.Count > 0) {
                materialType = m_activeOverrides.Last().m_materialType;
            } else {
                BiomeType biomeType = MapMgrBhv.LoadedBiome;
                BiomeDefault biomeDefault = GetBiomeDefault(biomeType);
                if (biomeDefault != null) {
                    materialType = biomeDefault.m_roadMaterialType.GetSelection();
                } else {
                    Debug.LogError("Couldn't find " + nameof(BiomeDefault) + " road material for \"" + biomeType + "\" " + nameof(BiomeType) + ".", gameObject);
                }
            }

            return materialType;
        }

        /// <summary>
        /// Sends a null material with the flag true so listeners drop any override state.
        /// </summary>
        private void ClearRoadMaterialState() {
            m_activeOverrides.Clear();

            EventRoadMaterialChanged.Trigger(null, true);
        }

        /// <summary>
        /// Pairs the instance id of the area that sent the enter with the material it set. The id
        /// is what an exit matches on.
        /// </summary>
        private struct OverrideEntry {
            public readonly int m_gameObjectGuid;
            public readonly RoadMaterialType m_materialType;

            public OverrideEntry(int gameObjectGuid, RoadMaterialType materialType) {
                m_gameObjectGuid = gameObjectGuid;
                m_materialType = materialType;
            }
        }
    }
}
