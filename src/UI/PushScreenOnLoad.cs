using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
    public class PushScreenOnLoad : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_ScreenToPush = default;

        [SerializeField]
        private ScreenStackBhv.Layer m_ScreenStackLayer = default;

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        public void Start()
        {
            // The screen stack may not exist yet on load, so the push waits until it does.
            StartCoroutine(
                CoroutineUtil.WaitForCondition(
                    () =>
                    {
                        return SingletonMonoBehaviour<ScreenStackBhv>.HasInstance(false);
                    },
                    OnCampaignInitialized
                )
            );
        }

        /// <summary>
        /// Once the screen stack exists push the screen onto the stack
        /// </summary>
        public void OnCampaignInitialized()
        {
            // Runs once, when the stack is first found.
            SingletonMonoBehaviour<ScreenStackBhv>.Instance.PushScreen(m_ScreenToPush.gameObject, m_ScreenStackLayer, null);
        }
    }
}
