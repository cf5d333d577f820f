/*
 * Counts colliders inside this trigger, so the narration-panel entry steps run only on the first
 * overlap and the exit steps only when the last collider leaves. Entry switches vehicle control
 * into narration-panel mode, clears the screen stack, and hides the minimap, biome panel and
 * tutorial toasts. Exit reveals the toasts and ends that mode.
 */
using Assets.Code.Game;
using Assets.Code.Tutorial;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map
{
    public class NarrationPanelSlowdownBhv : MonoBehaviour
    {
        private int m_collisionCount = 0;

        private void OnTriggerEnter(Collider other)
        {
            if (m_collisionCount == 0)
            {
                MapMgrBhv.Instance.GetVehicleControl().EnterNarrationPanel();
                ScreenStackBhv.Instance.Clear();
                MapMgrBhv.Instance.GetMinimapMgr().HideMinimap();
                GameUIBhv.Instance.HideBiomePanel();
                TutorialMgr.Instance.HideActiveToasts();
            }
            ++m_collisionCount;
        }

        private void OnTriggerExit(Collider other)
        {
            --m_collisionCount;
            if (m_collisionCount == 0)
            {
                TutorialMgr.Instance.RevealActiveToasts();
                MapMgrBhv.Instance.GetVehicleControl().ExitNarrationPanel();
            }
        }
    }
}
