/*
 * Loads an inspector-chosen scene from Start or OnEnable, as loadOn selects, or whenever LoadScene
 * is called; additive loads are tied to this object, while other loads go through the loading
 * screen.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Loading
{
    public class LoadSceneBhv : MonoBehaviour
    {
        [SceneDropdown]
        public string sceneNameToLoad;
        public bool additiveLoad;
        public AutoLoadBehaviour loadOn;

        public enum AutoLoadBehaviour
        {
            None,
            Start,
            Enable,
        }

        // Start is called before the first frame update
        void Start()
        {
            if (loadOn == AutoLoadBehaviour.Start)
            {
                LoadScene();
            }
        }

        private void OnEnable()
        {
            // OnEnable runs on every activation, so with Enable the load is requested again each
            // time the object is re-enabled.
            if (loadOn == AutoLoadBehaviour.Enable)
            {
                LoadScene();
            }
        }

        public void LoadScene()
        {
            if (additiveLoad)
            {
                TalbeVikSceneManagerBhv.LoadSceneAdditively(sceneNameToLoad, this.gameObject);
            }
            else
            {
                TalbeVikSceneManagerBhv.LoadSceneWithLoadingScreen(sceneNameToLoad);
            }
        }
    }
}
