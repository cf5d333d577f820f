/*
 * Shows one actor, chosen by a data-context integer, as a 3D model spawned at a spawn point and
 * viewed by a render camera. OnChange records the guid and drops the old model. The model is only
 * built once scenes have loaded, either straight from OnEnable or from OnScenesLoadedStart, and
 * m_IsCharacterDataLoaded makes that first load happen once. At runtime the 3D root is detached
 * into the first loaded scene at a far-off position, so OnDestroy removes it because it no longer
 * goes away with this object.
 */
using System;
using Assets.Code.Data;
using Assets.Code.Loading;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

namespace Assets.Code.UI.Rendering
{
  public class RenderCharacterToTextureBhv : Assets.Code.UI.DataContext.UiDisplayDataContextElement, IScenesLoadedStart
  {
    Code.Actor.ActorBhv m_SpawnedActor = null;
    Coroutine m_LoadingCoroutine = null;

    uint m_CurrentActorGuid;

    bool m_IsCharacterDataLoaded = false;
    [SerializeField] Transform m_3DRoot;
    [SerializeField] Transform m_SpawnPosition = null;
    [SerializeField] Vector3 m_3DWorldSpacePosition = new Vector3(0, 0, -500);
    [SerializeField] string m_StartingAnimatorState = "idle_neutral";
    [SerializeField] GameObject m_PlaceholderGameObject = null;
    [SerializeField] Camera m_RenderCamera;
    [SerializeField] private PlayableDirector m_fadeInDirector = null;

    public bool TrySetActiveCharacter(uint actorGuid)
    {
      try
      {
        if (null != m_SpawnedActor)
        {
          // The same actor is already shown, so it is kept and success is reported. OnChange
          // destroys the model before loading, so this shortcut only helps direct callers.
          if (m_SpawnedActor.GetActorGuid() == actorGuid)
          {
            return true;
          }
          Destroy(m_SpawnedActor.gameObject);
          m_SpawnedActor = null;
        }

        m_SpawnedActor = SingletonMonoBehaviour<Actor.ActorCreateGameObjectBhv>.Instance.CreateActorGameObject(
                        actorGuid,
                        m_SpawnPosition,
                        m_SpawnPosition.gameObject.layer,
                        m_StartingAnimatorState,
                        false
                    );
      }
      catch (Exception e)
      {
        // Any failure while creating the model is logged and reported as false. m_SpawnedActor is
        // left null if the old model was already destroyed.
        Debug.LogError(e.Message, gameObject);
        return false;
      }
      return null != m_SpawnedActor;
    }

    protected override void OnEnable()
    {
      base.OnEnable();

      // No need to wait for the coroutine if we are loading it at the start.
      if (Application.isPlaying && !TalbeVikSceneManagerBhv.isLoading)
      {
        OnScenesLoadedStart();
      }

      bool inPrefabEdit = GameObjectUtils.IsGameObjectInPrefabEditingScene(gameObject);
      if (Application.isPlaying && !inPrefabEdit && null != m_3DRoot)
      {
        // Move the GO out of the hierarchy to avoid being controlled by the level's root GO
        m_3DRoot.transform.SetParent(null);
        SceneManager.MoveGameObjectToScene(m_3DRoot.gameObject, SceneManager.GetSceneAt(0));
        m_3DRoot.transform.localScale = Vector3.one;
        m_3DRoot.transform.position = m_3DWorldSpacePosition;
      }
    }

    protected override void OnDisable()
    {
      base.OnDisable();
    }
    private void OnDestroy()
    {
      bool inPrefabEdit = GameObjectUtils.IsGameObjectInPrefabEditingScene(gameObject);

      // A null parent means OnEnable detached the root. A root still in the hierarchy is destroyed
      // along with its parent instead.
      if(null != m_3DRoot && m_3DRoot.transform.parent == null)
      {
        Destroy(m_3DRoot.gameObject);
      }
    }

    protected override void OnChange(IReadDataContextValue value)
    {
      if (null != m_SpawnedActor)
      {
        Destroy(m_SpawnedActor.gameObject);
        m_SpawnedActor = null;
      }

      // Until the first scene load the guid is only stored; OnScenesLoadedStart loads it later.
      m_CurrentActorGuid = (uint)value.IntValue;
      if (m_IsCharacterDataLoaded)
      {
        LoadCurrentActor();
      }
    }

    private void LoadCurrentActor()
    {
      // An invalid guid skips spawning, so the placeholder is shown instead. The fade-in replays
      // from the start either way.
      bool isNewActorValid = ActorUtils.IsValid(m_CurrentActorGuid) && TrySetActiveCharacter(m_CurrentActorGuid);

      if (null != m_PlaceholderGameObject)
      {
        m_PlaceholderGameObject.SetActive(!isNewActorValid);
      }
      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_fadeInDirector, null);
      m_fadeInDirector.Play();
      m_LoadingCoroutine = null;
    }

    public void OnScenesLoadedStart()
    {
      if (!m_IsCharacterDataLoaded)
      {
        m_IsCharacterDataLoaded = true;
        LoadCurrentActor();
      }
    }
  }
}
