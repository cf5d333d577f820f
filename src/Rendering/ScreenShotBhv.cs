/*
 * Captures the screen as a supersampled PNG and passes the bytes to ScreenShotter.Save, keeping
 * its result in feedback. Capture finds or creates the single instance, sets the scale and raises
 * capturePending. LateUpdate then starts CaptureRoutine once no earlier routine is running, and
 * captureRoutine stays set until shortly after saving, so captures run one at a time. A hidden
 * temporary instance is created when none exists and is destroyed after destroyTime.
 */
#pragma warning disable 162 // unreachable code
#pragma warning disable 108 // member hides a member from a base class
#pragma warning disable 114 // member hides a member from a base class (missing new)
#pragma warning disable 164 // no references to the function
#pragma warning disable 219 // assigned but its value is never used
#pragma warning disable 414 // private field assigned but not used
#pragma warning disable  67 // never used event warning
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace Assets.Code.Rendering
{
    [ExecuteAlways, DisallowMultipleComponent]
    public class ScreenShotBhv : MonoBehaviour
    {
        public static ScreenShotBhv Instance { get; private set; }

        /// <summary>
        /// Pixel size of the capture. For example, a 1920x1080 screen with superSize 4 gives
        /// 7680x4320.
        /// </summary>
        public Vector2Int Size { get { return new Vector2Int(Screen.width * superSize, Screen.height * superSize); } }


        int superSize;

        [HideInInspector]
        public string feedback;
        [HideInInspector]
        public bool capturePending;
        [HideInInspector]
        public Coroutine captureRoutine;
        [HideInInspector]
        public bool isTemp;

        Texture2D screenShot;

        void Reset()
        {
            superSize = 4;
        }
        /// <summary>
        /// Every later instance destroys its own GameObject, so Instance keeps pointing at the
        /// first.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                FXUtils.Destroy(gameObject);
            }
        }
        void OnDestroy()
        {
            if (screenShot != null)
            {
                FXUtils.Destroy(screenShot);
            }
        }
        void LateUpdate()
        {
            // A request made while a routine is running stays pending and starts on the first
            // LateUpdate after captureRoutine is cleared.
            if (capturePending && captureRoutine == null)
            {
                capturePending = false;
                captureRoutine = StartCoroutine(CaptureRoutine());
            }
        }
        IEnumerator CaptureRoutine()
        {
            // Waits until the frame has finished rendering so the capture holds the complete
            // frame.
            yield return new WaitForEndOfFrame();

            // The previous texture is destroyed before it is replaced; the last one
            // is destroyed in OnDestroy.
            if (screenShot != null)
            {
                FXUtils.Destroy(screenShot);
            }
            screenShot = ScreenCapture.CaptureScreenshotAsTexture(superSize);

            byte[] bytes = screenShot.EncodeToPNG();
            feedback = ScreenShotter.Save(bytes, Size, null, null);

            // Real time, so this still passes when timeScale is zero. It spaces consecutive
            // captures at least 0.1 seconds apart.
            yield return new WaitForSecondsRealtime(0.1f);

            captureRoutine = null;
        }
        public static ScreenShotBhv Capture(int superSize = 1, float destroyTime = 1f)
        {
            ScreenShotBhv ssb = Instance;

            if (!ssb)
            {
                // Adding the component runs Awake immediately, which sets Instance to this new
                // object when none exists.
                GameObject go = new GameObject("ScreenShotter", typeof(ScreenShotBhv));
                ssb = go.GetComponent<ScreenShotBhv>();
                go.hideFlags = HideFlags.HideAndDontSave;
                ssb.isTemp = true;
            }

            ssb.superSize = superSize;
            ssb.capturePending = true;

            // Only a temporary instance is scheduled for destruction, and a negative destroyTime
            // keeps it alive.
            if (ssb.isTemp && destroyTime >= 0f)
            {
                FXUtils.Destroy(ssb.gameObject, destroyTime);
            }

            return ssb;
        }
    }
}
