/*
 * Keeps the cinematic screen's children active only while the CINEMATIC game mode is in effect,
 * and passes skip-dialog visibility and hold-progress fill on from the video controller. Children
 * switch on when entering that mode starts and switch off once leaving it completes; on enable
 * they are matched to the current mode. Both skip calls do nothing when the dialog or its bar is
 * unassigned.
 */
using Assets.Code.Game;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Video
{
    public class MovieScreenBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        public VideoSkipScreenWidgetBhv m_skipDialog;


        private void OnEnable()
        {
            // A coroutine can only be started on an active object; otherwise the children are set
            // at once.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(OnEnableSetActiveCoroutine());
            } else {
                SetChildrenActive(GameModeMgr.CurrentMode == GameModeType.CINEMATIC);
            }
        }

        private IEnumerator OnEnableSetActiveCoroutine() {
            // Wait while the canvas is rebuilding the layout.
            while (CanvasUpdateRegistry.IsRebuildingLayout()) {
                yield return null;
            }

            SetChildrenActive(GameModeMgr.CurrentMode == GameModeType.CINEMATIC);
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.CINEMATIC)
            {
                SetChildrenActive(true);
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.CINEMATIC)
            {
                SetChildrenActive(false);
            }
        }

        public void SetSkipDialogVisible(bool isVisible)
        {
            m_skipDialog?.SetVisibility(isVisible);
        }

        /// <summary>
        /// Takes a fraction from 0 to 1 and writes it straight to the bar's fillAmount.
        /// </summary>
        public void SetProgressBarLength(float percentComplete)
        {
            if (m_skipDialog != null && m_skipDialog.m_loadingBar != null)
            {
                m_skipDialog.m_loadingBar.fillAmount = percentComplete;
            }
        }

        private void SetChildrenActive(bool active)
        {
            for(int i = transform.childCount - 1; i > -1; --i)
            {
                transform.GetChild(i).gameObject.SetActive(active);
            }
        }
    }
}
