using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.Loading
{
    /// <summary>
    /// Loads one scene additively once the game installer has run, and unloads it again when this
    /// object is destroyed.
    /// </summary>
    public class AdditivelyLoadScene : MonoBehaviour
    {
        private bool m_IsApplicationQuitting;

        [SerializeField]
        [SceneDropdown]
        private string m_SceneToLoad;
        [SerializeField, Tooltip("Should the root objects of the scene be offset?")]
        private Vector3 m_WorldOffset;

        private void Start()
        {
            if (string.IsNullOrEmpty(m_SceneToLoad))
            {
                return;
            }

            // Prevents a second copy of the scene when it is already loaded, for example when it
            // was opened by hand or loaded by an earlier instance.
            if (SceneManager.GetSceneByName(m_SceneToLoad).isLoaded)
            {
                return;
            }

            // The load is deferred until after GameInstaller installs, because the scene manager
            // it calls belongs to the installed systems.
            Globals.RegisterPostInstallerCallback<GameInstaller>(() =>
            {

                // A zero offset takes the overload without an offset.
                if (m_WorldOffset == Vector3.zero)
                {
                    TalbeVikSceneManagerBhv.LoadSceneAdditively(m_SceneToLoad, gameObject);
                }
                else
                {
                    TalbeVikSceneManagerBhv.LoadSceneAdditively(m_SceneToLoad, gameObject, null, m_WorldOffset);
                }
            });
        }

        private void OnDestroy()
        {
            if (string.IsNullOrEmpty(m_SceneToLoad) || ApplicationUtils.IsApplicationQuitting) // By not unloading the scene on quit, we can avoid getting in a state where the cleanup never finishes.
            {
                return;
            }

            // Since the Game Installer object is on this scene, and it shouldn't be destroyed,
            // We must fool the unloading to think that this object is not a part of this scene 
            TalbeVikSceneManagerBhv.UnloadAdditiveScene(m_SceneToLoad, this.gameObject, false);
        }
    }
}
