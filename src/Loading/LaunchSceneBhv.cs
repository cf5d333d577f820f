/*
 * On Awake, starts a single-mode Addressables load of the named scene and keeps this component
 * across scene loads; UnloadLoadingSceneAsync later destroys this object and unloads that scene
 * through the stored handle.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Assets.Code.Loading
{
    public class LaunchSceneBhv : MonoBehaviour
    {
        private AsyncOperationHandle<SceneInstance> LoadingSceneLoadHandle { get; set; }

        public AsyncOperationHandle<SceneInstance> UnloadLoadingSceneAsync()
        {
            UnityEngine.Object.Destroy(gameObject);
            return Addressables.UnloadSceneAsync(LoadingSceneLoadHandle, true);
        }

        private void Awake()
        {
            LoadingSceneLoadHandle = Addressables.LoadSceneAsync("rh_splash_launch", LoadSceneMode.Single);
            DontDestroyOnLoad(this);
        }
    }
}
