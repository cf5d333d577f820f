/*
 * Hooks a single hotkey, F8 unless set otherwise in the Inspector, into DebugMgr at Start through
 * its CallOnInstance helper. Pressing it has CommonUiBhv push the user report screen onto the
 * Pause layer of the screen stack.
 */
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.InputSystem;

//================================================================
//! Opens the user report screen when the report hotkey is pressed.
//================================================================
public class UserReportingHotkeyBhv : MonoBehaviour
{
  [SerializeField]
  private Key m_hotkey = Key.F8;

  private void Start()
  {
    SingletonMonoBehaviour<DebugMgr>.CallOnInstance(debugMgr => debugMgr.OnKeyPressed(ShowUserReportScreen, m_hotkey));
  }

  private void ShowUserReportScreen()
  {
    SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowUserReportScreen(new UserReportingUiBhv.UserReportingUiPushParams(true), ScreenStackBhv.Layer.Pause);
  }
}
