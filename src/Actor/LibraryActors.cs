using Assets.Code.Actor.Events;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Code.Actor
{
  /// <summary>
  /// Actor instances keyed by GUID. GUIDs start at 1 and only grow, because 0 marks an invalid
  /// actor.
  /// </summary>
  public class LibraryActors : Library<uint, ActorInstance>
  {
    public static LibraryActors LibraryActorsInstance { get{ return SingletonMonoBehaviour<Library<uint, ActorInstance>>.s_instance as LibraryActors; } }
    public const uint INVALID_ACTOR_GUID = 0;

    /// <summary>
    /// Does nothing when the folder is missing. Only actors marked to be saved are written, each
    /// under the key "ActorGUID" plus its GUID, for example "ActorGUID7".
    /// </summary>
    public void SaveToJson(string saveFolder, string actorFilename)
    {
      if (!Directory.Exists(saveFolder))
        return;

      JObject actorsInfoJson = new JObject();
      ActorInstance[] actorInstances = ListUtils.ToArray(GetLibraryElements());
      foreach (ActorInstance actorInstance in actorInstances)
      {
        if (actorInstance != null && actorInstance.GetShouldSave())
        {
          actorsInfoJson.Add(string.Format("ActorGUID{0}", actorInstance.ActorGuid), actorInstance.SaveToJson());
        }
      }

      FileUtils.SaveTextToFile(saveFolder + "/" + actorFilename, actorsInfoJson.ToString());
    }

    /// <summary>
    /// Reads actors either from every file in loadFolder or from an object that has already been
    /// parsed. With isValidationOnly set, files are only parsed so a bad one can be reported.
    /// </summary>
    public void LoadFromJson(string loadFolder, JObject loadedJson, bool isValidationOnly)
    {
      JObject[] parsedActorJsons = null;

      //We may already have an array of parsed Json Actor Infos if we are loading from the JsonCutscene Load System
      if (loadedJson == null)
      {
        if (!Directory.Exists(loadFolder))
          return;

        //Load actors from successful read actor files
        string[] allActorFiles = Directory.GetFiles(loadFolder);
        parsedActorJsons = new JObject[allActorFiles.Length];
        for (int i = 0; i < parsedActorJsons.Length; ++i)
        {
          JObject parsedActorJson = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(allActorFiles[i], true), false);
          if (parsedActorJson != null)
          {
            parsedActorJsons[i] = parsedActorJson;
          }
          else
          {
            //If we fail to parse one of the Actors, Abort and roll back
            SaveUtils.UpdateSaveValidationForMissingOrInvalidRunSaveFile(RunSaveFile.ACTORS);
            // Later slots are left null once a file fails to parse, so any actor files after the
            // bad one are not loaded.
            break;
          }
        }
      }

      if (!isValidationOnly)
      {
        //We may already have an array of parsed Json Actor Infos if we are loading from the JsonCutscene Load System
        if (loadedJson != null)
        {
          // The values of the object's properties become the actor JSONs, in property order. A
          // value that is not a JObject becomes null.
          parsedActorJsons = new JObject[loadedJson.Count];
          int index = 0;
          foreach (JProperty child in loadedJson.Children<JProperty>())
          {
            parsedActorJsons[index] = child.Value as JObject;
            index++;
          }
        }

        //Validate the actors are all still being used
        List<ActorInfo> parsedActorInfos = new List<ActorInfo>();
        // When isValidationOnly is false and loadedJson is null, this array holds the file
        // results. It is null only if the folder was missing, and that case has already returned.
        foreach (JObject parsedActorJson in parsedActorJsons)
        {
          ActorInfo parsedActorInfo = ActorInfo.Parse(parsedActorJson);
          if (parsedActorInfo != null)
          {
            parsedActorInfos.Add(parsedActorInfo);
          }
        }

        //Load all our valid actors after validation
        foreach (ActorInfo parsedActorInfo in parsedActorInfos)
        {
          // This starts true, so an actor whose resource id no longer exists is skipped without
          // logging an error.
          bool indicatesSuccessfulLoadAttempt = true;
          ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(parsedActorInfo.m_ActorDataId, true);
          if (actorResource != null)
          {
            JObject actorJsonObj = parsedActorInfo.m_JsonObject;

            ActorInstance actorInstance = new ActorInstance(actorResource, parsedActorInfo.m_ActorGuid);
            // The next GUID is raised past each loaded GUID before any new actor is created, so
            // new actors never reuse a loaded id.
            UpdateNextActorGuid(parsedActorInfo.m_ActorGuid);

            actorInstance.LoadFromJson(actorJsonObj);
            // Passing true marks this as a load; the instance is kept only if it then reports
            // itself as valid.
            actorInstance.PostCreate(true);

            if (actorInstance.GetIsLoadValid())
            {
              SingletonMonoBehaviour<Library<uint, ActorInstance>>.s_instance.AddLibraryElement(actorInstance);
              indicatesSuccessfulLoadAttempt = true;
            }
            else
            {
              indicatesSuccessfulLoadAttempt = false;
            }       
          }
          if (!indicatesSuccessfulLoadAttempt)
          {
            Debug.LogError("Actor: Failed to load actor " + parsedActorInfo.m_ActorDataId + "-" + parsedActorInfo.m_ActorGuid);
          }
        }
      }
    }

    public void RemoveUnsavedActors()
    {
      RemoveAllLibraryElements((ActorInstance actorInstance) => { return !actorInstance.GetShouldSave(); });
    }

    //Create an instance of the actor object in the library and returns the unique GUID of the actor instance
    public uint CreateActor(string actorDataId)
    {
      uint actorInstanceGuid = INVALID_ACTOR_GUID;

      ResourceActorSkin actorSkinResource = Singleton<ResourceDatabaseActorSkins>.Instance.GetResource(actorDataId, false);
      ResourceActorWeaponKit actorWeaponKitResource = null;
      if (actorSkinResource != null)
      {
        actorDataId = actorSkinResource.BaseResourceActor.name;
      }
      else
      {
        actorWeaponKitResource = Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetResource(actorDataId, false);
        if (actorWeaponKitResource != null)
        {
          actorDataId = actorWeaponKitResource.BaseResourceActor.name;
        }
      }

      ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorDataId, true);
      if (actorResource != null)
      {
        actorInstanceGuid = CreateActor(actorResource, actorSkinResource, actorWeaponKitResource);
      }

      return actorInstanceGuid;
    }

    //Create an actor if one of the same data id is not already stored. Useful for library shortcuts. Returns the unique ID of the created/retrieved Actor
    public uint CreateActorIfNecessary(string actorDataId)
    {
      uint actorInstanceGuid = INVALID_ACTOR_GUID;
      ActorInstance actorInstance = GetFirstLibraryElement((ActorInstance actor) => { return actor.ActorDataId == actorDataId; });
      if (actorInstance != null)
      {
        actorInstanceGuid = actorInstance.m_ActorGuid;
      }
      else
      {
        actorInstanceGuid = CreateActor(actorDataId);
      }
      return actorInstanceGuid;
    }

    /// <summary>
    /// Uses the current next GUID and then advances it. For example, a next GUID of 5 gives the
    /// actor 5 and moves the next GUID to 6.
    /// </summary>
    public uint CreateActor(ResourceActor actorResource, ResourceActorSkin actorSkinResource = null, ResourceActorWeaponKit actorWeaponKitResource = null)
    {
      uint actorInstanceGuid = m_NextActorGuid;
      CreateActorInstance(m_NextActorGuid, actorResource, actorSkinResource, actorWeaponKitResource);
      //Update next GUID
      UpdateNextActorGuid(m_NextActorGuid);
      return actorInstanceGuid;
    }

    public void CreateActorInstance(uint actorGuid, ResourceActor actorResource, ResourceActorSkin actorSkinResource, ResourceActorWeaponKit actorWeaponKitResource)
    {
      //Create actor instance and set it in library
      ActorInstance actorInstance = new ActorInstance(actorResource, actorGuid);
      actorInstance.SetSkin(actorSkinResource);
      actorInstance.SetWeaponKit(actorWeaponKitResource);

      actorInstance.PostCreate();
      AddLibraryElement(actorInstance);
    }

    /// <summary>
    /// actorIndex is an index into the actor resource database, not into this library. Only the
    /// first instance that uses that resource gets its skin and kit references cleaned and is then
    /// removed.
    /// </summary>
    public void RemoveActorLibraryElement(int actorIndex)
    {
      //Cleanup the actor resource asset, also cleans up all additional asset references
      string actorResourceName = Singleton<ResourceDatabaseActors>.Instance.GetResourceNameAtIndex(actorIndex, false);
      ResourceActor actorResource;
      if (Singleton<ResourceDatabaseActors>.Instance.TryGetResourceAtIndex(actorIndex, out actorResource))
      {
        actorResource.ReleaseAssetReferences();
      }

      //Cleanup additional actor Skin/WeaponKit asset references not automatically cleaned up
      IReadOnlyList<ActorInstance> actorInstances = GetLibraryElements();
      int actorCount = actorInstances.Count;

      int actorCheckIndex = -1;
      for(int i = 0; i < actorCount; ++i)
      {
        if (actorInstances[i].ActorDataId.Equals(actorResourceName))
        {
          actorCheckIndex = i;
          break;
        }
      }


      if(actorCheckIndex < 0)
      {
        return;
      }

      ActorInstance actorInstance = actorInstances[actorCheckIndex];
      if (!string.IsNullOrWhiteSpace(actorInstance.ActorSkinId))
      {
        Singleton<ResourceDatabaseActorSkins>.Instance.CleanAssetReference(actorInstance.ActorSkinId);
      }
      if (!string.IsNullOrWhiteSpace(actorInstance.ActorWeaponKitId))
      {
        Singleton<ResourceDatabaseActorWeaponKits>.Instance.CleanAssetReference(actorInstance.ActorWeaponKitId);
      }

      //Finally remove the actor instance from the library
      RemoveLibraryElement(actorInstances[actorCheckIndex]);
    }

    /// <summary>
    /// Keeps the next GUID above every GUID seen so far. Loading GUID 9 while the next GUID is 4
    /// sets it to 10, and a smaller GUID leaves it unchanged.
    /// </summary>
    public void UpdateNextActorGuid(uint loadedActorGuid)
    {
      //Reset our next unique actor ID if we loaded in Actors with higher GUIDs than our currently stored one
      if (loadedActorGuid >= m_NextActorGuid)
      {
        m_NextActorGuid = loadedActorGuid + 1;
      }
    }

    /// <summary>
    /// The actor must exist, since its fields are read without a null check. It is rebuilt under
    /// the same GUID with the same resource, skin and kit, so its state returns to that of a new
    /// actor.
    /// </summary>
    public void ResetActor(uint resetActorGuid)
    {
      //Remove old actor library reference making sure not to downcount asset reference
      ActorInstance actorInstance = GetLibraryElement(resetActorGuid);
      ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId, true);
      ResourceActorSkin actorSkinResource = null;
      if (actorInstance.ActorSkinId != null)
      {
        actorSkinResource = Singleton<ResourceDatabaseActorSkins>.Instance.GetResource(actorInstance.ActorSkinId, true);
      }

      ResourceActorWeaponKit actorWeaponKitResource = null;
      if (actorInstance.ActorWeaponKitId != null)
      {
        actorWeaponKitResource = Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetResource(actorInstance.ActorWeaponKitId, true);
      }

      // The skin and kit resources are looked up before removal so they can be given to the new
      // instance.
      RemoveLibraryElement(actorInstance);

      //Create a reset actor instance and set it in library
      CreateActorInstance(resetActorGuid, actorResource, actorSkinResource, actorWeaponKitResource);

      //Send event to reinitialize other refences
      EventActorReset.Trigger(resetActorGuid);
    }

    public IReadOnlyActorInstance GetReadOnlyLibraryElement(uint actorGuid)
    {
      return SingletonMonoBehaviour<Library<uint, ActorInstance>>.s_instance.GetLibraryElement(actorGuid);
    }

    public override IResourceDatabase GetResourceDatabase()
    {
      return Singleton<ResourceDatabaseActors>.Instance;
    }

    /// <summary>
    /// Removing an element also destroys the instance, so callers must not use it afterwards.
    /// </summary>
    protected override void OnRemoveLibraryElement(ActorInstance actorInstance)
    {
      base.OnRemoveLibraryElement(actorInstance);

      if (actorInstance != null)
      {
        actorInstance.Destroy();
      }
    }

    public LibraryActors()
    {
    }

    uint m_NextActorGuid = 1;
  }
}
