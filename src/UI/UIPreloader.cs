using Assets.Code.Game;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI { 
    /// <summary>
    /// This class is used to preload UI resources needed for sub-screens in an area or game mode.
    /// If used, the UI system will preload the specified UI prefabs to the UI pool as soon as possible.
    /// These UI prefabs will not be consumed by the UI system, and will be available for instantiation.
    /// </summary>
    public class UIPreloader : MonoBehaviour, IGameModeEnterStart
    {
        [Header("Inn Subpanels")]
        [SerializeField]
        private GameObject[] m_innUIPreload = null;

        [Header("Altar Of Hope Subpanels")]
        [SerializeField]
        private GameObject[] m_altarOfHopePreload = null;

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Screens from the previous mode are unloaded before any preloading. Modes other than
            // INN and ALTAR_OF_HOPE unload and preload nothing.
            SingletonMonoBehaviour<ScreenStackBhv>.Instance.UnloadUI();

            if (enteringGameMode == GameModeType.INN) {
                PreloadUI(m_innUIPreload);
            }
            if (enteringGameMode == GameModeType.ALTAR_OF_HOPE) {
                PreloadUI(m_altarOfHopePreload);
            }
        }

        /// <summary>
        /// Each prefab goes into the screen stack's pool. A null array here would throw.
        /// </summary>
        private void PreloadUI(GameObject[] uiPrefabs)
        {
            foreach(var uiPrefab in uiPrefabs) {
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.PreloadUI(uiPrefab);
            }
        }
    }
}
