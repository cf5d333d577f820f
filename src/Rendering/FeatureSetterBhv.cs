/*
 * Switches the Universal Render Pipeline renderer used by this camera whenever a game mode starts.
 * It picks the renderer index from the first mapping whose game mode matches, and falls back to
 * the default index when none does.
 */
using System.Collections.Generic;
using Assets.Code.Game;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Assets.Code.Rendering
{
    [RequireComponent(typeof(UniversalAdditionalCameraData))]
    [ExecuteAlways]
    public class FeatureSetterBhv : MonoBehaviour, IGameModeEnterStart
    {
        [System.Serializable]
        public class GameModeToRendererMapping
        {
            [SerializeField]
            private SelectionGameModeType m_GameModeType;
            /// <summary>
            /// The serialized selection is resolved each time this property is read.
            /// </summary>
            public GameModeType gameModeType => m_GameModeType.GetSelection();

            public int RendererIndex => m_RendererIndex;

            [SerializeField]
            [RendererIndex]
            private int m_RendererIndex = 1;
        }

        [SerializeField]
        [RendererIndex]
        private int m_DefaultRendererIndex = 1;

        [SerializeField]
        private List<GameModeToRendererMapping> m_GameModeMapping = new List<GameModeToRendererMapping>();

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            SetRendererByGameMode(enteringGameMode);
        }

        private void SetRendererByGameMode(GameModeType gameMode)
        {
            var rendererIndex = m_DefaultRendererIndex;
            // List order matters, because when the same mode appears more than once the earliest
            // entry wins.
            foreach (var gameModeToRendererMapping in m_GameModeMapping)
            {
                if (gameModeToRendererMapping.gameModeType == gameMode)
                {
                    rendererIndex = gameModeToRendererMapping.RendererIndex;
                    break;
                }
            }

            // The renderer is set again on every mode start, even when the index has not changed.
            var renderCameraData = GetComponent<UniversalAdditionalCameraData>();
            renderCameraData.SetRenderer(rendererIndex);
        }
    }
}
