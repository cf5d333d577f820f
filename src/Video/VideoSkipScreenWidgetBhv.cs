using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Video
{
    /// <summary>
    /// Prompt shown during skippable cinematics.
    /// </summary>
    public class VideoSkipScreenWidgetBhv : MonoBehaviour
    {
        // m_loadingBar is null signals we are not using the hold to skip feature.
        public Image m_loadingBar;

        public void SetVisibility(bool visible)
        {
            // SetActive is called only when the state changes, so repeated calls do not reactivate
            // the object.
            if (transform.gameObject.activeSelf != visible)
            {
                transform.gameObject.SetActive(visible);                
            }
        }
    }
}
