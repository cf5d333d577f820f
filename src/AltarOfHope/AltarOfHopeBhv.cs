/*
 * Keeps one altar of hope system alive while the altar game mode runs. On entry it restores the
 * system from save data or builds a new one, then calls PostCreate with a flag saying which
 * happened. When the mode's exit completes it destroys the system and drops the reference. Save
 * code reads and writes the system through SaveToJson and LoadFromJson. Other altar code reaches
 * the memory store inventory, milestone pool, map canvas and UI buttons through this singleton,
 * and ending the visit moves to hero selection.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.AltarOfHope
{
    /// <summary>
    /// Runs the altar of hope system while the game is in the altar mode: creates it (or loads it)
    /// on entry, and leaves for hero selection when the player ends the visit.
    /// </summary>
    public class AltarOfHopeBhv : SingletonMonoBehaviour<AltarOfHopeBhv>, IGameModeEnterStart, IGameModeExitComplete
    {
        [SerializeField] private CanvasGroup m_MapCanvasGroup;
        [SerializeField] private GameObjectPoolBhv m_MilestonePool;
        [SerializeField] private AltarOfHopeUiBhv m_AltarOfHopeUi;

        private AltarOfHopeSystem m_AltarOfHopeSystem;

        public bool HasActiveSystem => m_AltarOfHopeSystem != null;
        public bool IsIntro => m_AltarOfHopeSystem != null && m_AltarOfHopeSystem.IsIntro;

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.ALTAR_OF_HOPE)
            {
                // Cleared first so the check below can tell whether loading assigned a system,
                // since LoadFromJson is the member that sets it.
                m_AltarOfHopeSystem = null;
                if (isLoad)
                {
                    SaveUtils.TryLoadAltarOfHope(false);
                }
                // A failed load starts a fresh visit.
                bool isLoaded = m_AltarOfHopeSystem != null;
                if (!isLoaded)
                {
                    m_AltarOfHopeSystem = new AltarOfHopeSystem();
                }
                m_AltarOfHopeSystem.PostCreate(isLoaded);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.ALTAR_OF_HOPE && m_AltarOfHopeSystem != null)
            {
                m_AltarOfHopeSystem.Destroy();
                m_AltarOfHopeSystem = null;
            }
        }

        public void EndAltarOfHope()
        {
            // While a mode change is under way the request is ignored, so repeated calls start
            // only one transition.
            if (!Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                Singleton<GameModeMgr>.Instance.SetMode(GameModeType.HERO_SELECT, false);
            }
        }

        public JToken SaveToJson()
        {
            // Null when no system exists, so nothing is saved for the altar.
            return m_AltarOfHopeSystem?.ToJson();
        }

        public void LoadFromJson(JObject data)
        {
            m_AltarOfHopeSystem = new AltarOfHopeSystem(data);
        }

        public ItemInventory GetMemoryStoreInventory()
        {
            return m_AltarOfHopeSystem?.MemoryStoreInventory;
        }

        public GameObjectPoolBhv GetMilestonePool()
        {
            return m_MilestonePool;
        }

        public void SetMapCanvasGroupInteractable(bool isInteractable)
        {
            if (m_MapCanvasGroup != null)
            {
                m_MapCanvasGroup.interactable = isInteractable;
                // Raycast blocking follows interactable, so a disabled map neither responds to
                // clicks nor catches them.
                m_MapCanvasGroup.blocksRaycasts = isInteractable;
            }
        }

        public void CheckToEnableSubScreenButtons()
        {
            if (m_AltarOfHopeUi != null)
            {
                m_AltarOfHopeUi.CheckToEnableSubScreenButtons();
            }
        }
    }
}
