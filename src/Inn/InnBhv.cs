/*
 * Owns one InnSystem for as long as the inn mode lasts and forwards the UI's queries and commands
 * to it. Each forwarder returns an empty default (INACTIVE, -1, an empty list, null or false) when
 * no system exists. On entering the inn mode, it attempts a load when the entry is a load. It
 * counts the inn as loaded only if the field is set afterwards; otherwise it builds a new one.
 * Each frame it updates the system and, once the system reports completion, hands off the selected
 * biome choice and switches to the embark mode.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Inn
{
    /// <summary>
    /// Runs the inn system while the game is in the inn mode: creates it (or loads it) on entry,
    /// updates it every frame and embarks on the chosen next region once the inn is complete.
    /// </summary>
    public class InnBhv : SingletonMonoBehaviour<InnBhv>, IGameModeEnterAsyncPreStart, IGameModeExitComplete
    {
        private InnSystem m_InnSystem;

        // Made while the mode change waits: the inn's presentation waits on the inn's first states (preload, start).
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType enteringGameMode, bool isLoad)
        {
            // An existing system is kept, so creation happens only when none is set. The method
            // returns true whatever the mode.
            if (enteringGameMode == GameModeType.INN && m_InnSystem == null)
            {
                m_InnSystem = null;
                if (isLoad)
                {
                    SaveUtils.TryLoadInn(false);
                }
                // A failed load starts a fresh inn.
                bool isLoaded = m_InnSystem != null;
                if (!isLoaded)
                {
                    m_InnSystem = new InnSystem();
                }
                // PostCreate is told whether the system came from save data or was newly built.
                m_InnSystem.PostCreate(isLoaded);
            }
            return true;
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.INN && m_InnSystem != null)
            {
                m_InnSystem.Destroy();
                m_InnSystem = null;
            }
        }

        protected override void MonoUpdate()
        {
            if (m_InnSystem != null)
            {
                m_InnSystem.Update();
                if (m_InnSystem.GetIsComplete())
                {
                    // The chosen region is embarked on; leaving the embark hands it to the map.
                    SingletonMonoBehaviour<Embark.EmbarkBhv>.Instance.SetNextBiome(m_InnSystem.GetSelectedBiomeChoice(), false);
                    // The selected choice is read before Destroy, because it comes from the system
                    // being torn down.
                    m_InnSystem.Destroy();
                    m_InnSystem = null;
                    Singleton<GameModeMgr>.Instance.SetMode(GameModeType.EMBARK, false);
                }
            }
        }

        public JToken SaveToJson()
        {
            // Returns null when no inn is active, so callers saving the game must accept a null
            // token.
            return m_InnSystem?.ToJson();
        }

        public void LoadFromJson(JObject data)
        {
            // This sets the field that GameModeEnterAsyncPreStart checks after its load attempt to
            // decide whether the inn was loaded.
            m_InnSystem = new InnSystem(data);
        }

        public void NextState()
        {
            m_InnSystem?.UserInputIncrementState();
        }

        public void CompleteInn()
        {
            m_InnSystem?.SetComplete();
        }

        public InnState GetInnState()
        {
            return m_InnSystem != null ? m_InnSystem.GetInnState() : InnState.INACTIVE;
        }

        public InnDefinition GetInnDefinition()
        {
            return m_InnSystem?.InnDefinition;
        }

        public IReadOnlyList<uint> GetHireActorGuids()
        {
            return m_InnSystem != null ? m_InnSystem.HireActorGuids : System.Array.Empty<uint>();
        }

        public IReadOnlyList<BiomeChoice> GetBiomeChoices()
        {
            return m_InnSystem != null ? m_InnSystem.BiomeChoices : System.Array.Empty<BiomeChoice>();
        }

        public BiomeChoice GetSelectedBiomeChoice()
        {
            return m_InnSystem?.GetSelectedBiomeChoice();
        }

        public bool HasSelectedBiomeChoice()
        {
            // True only when a system exists and it reports a selected choice.
            return GetSelectedBiomeChoice() != null;
        }

        public void SetSelectedBiomeChoiceIndex(int index)
        {
            m_InnSystem?.SetSelectedBiomeChoiceIndex(index);
        }

        public int GetInnKeeperIndex()
        {
            // -1 signals that no inn is active.
            return m_InnSystem != null ? m_InnSystem.GetInnKeeperIndex() : -1;
        }

        public void SetInnKeeperIndex(int index)
        {
            m_InnSystem?.SetInnKeeperIndex(index);
        }

        public ItemInventory GetStoreInventory()
        {
            return m_InnSystem?.StoreInventory;
        }

        public bool GetStoreViewed()
        {
            return m_InnSystem != null && m_InnSystem.GetStoreViewed();
        }

        public void SetStoreViewed()
        {
            m_InnSystem?.SetStoreViewed();
        }
    }
}
