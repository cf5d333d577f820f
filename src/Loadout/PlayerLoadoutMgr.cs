/*
 * Holds the current profile's actor and party loadouts in one save instance and forwards every
 * add, remove and query to it. Each add or remove sets a dirty flag that SaveToJson checks
 * together with the instance's own change check, so unchanged data is not rewritten. When the
 * current profile changes, the outgoing profile's loadouts are written under the profiles save
 * root if that profile still exists, and then loading for the new profile is requested through
 * SaveUtils. LoadFromJson replaces the instance from a file named by the profile GUID, falling
 * back to an empty instance.
 */
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using LoadingSequencer.Src;
using Newtonsoft.Json.Linq;
using RedExternal;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Code.Loadout
{
    public class PlayerLoadoutMgr : SingletonMonoBehaviour<PlayerLoadoutMgr>
    {
        public const string SAVE_PREFIX = "loadout_";
        public const string SAVE_SUFFIX = ".json";

        /// <summary>
        /// Replaced in full on every load, and null between DoShutdown and the next Initialize.
        /// </summary>
        private PlayerLoadoutSaveInstance m_SaveInstance;
        /// <summary>
        /// Set by each add or remove made through this manager, and cleared only after SaveToJson
        /// writes the file.
        /// </summary>
        private bool m_HasChangedSinceLastSave;

        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            m_SaveInstance = new PlayerLoadoutSaveInstance();

            AddEventListeners();
        }

        protected override void DoShutdown()
        {
            base.DoShutdown();

            m_SaveInstance = null;

            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged, false, -1_000);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventCurrentProfileChanged>(HandleEventCurrentProfileChanged);
        }

        private void HandleEventCurrentProfileChanged(EventCurrentProfileChanged eventCurrentProfileChanged)
        {
            // The outgoing profile's edits are written first, unless there was none or it is gone.
            uint previousProfileGuid = eventCurrentProfileChanged.m_PreviousProfileGuid;
            // Saving comes before the load on the next line, so the outgoing edits are written
            // while m_SaveInstance still holds them.
            if (ProfileBhv.Instance.GetProfileByGUID(previousProfileGuid) != null)
            {
                SaveToJson(SaveUtils.PROFILES_SAVE_ROOT_PATH, previousProfileGuid);
            }

            SaveUtils.LoadLoadoutsForProfile(eventCurrentProfileChanged.m_CurrentProfileGuid);
        }

        /// <summary>
        /// Example: profile GUID 42 gives "loadout_42.json".
        /// </summary>
        public static string GetSaveFilename(uint profileGuid)
        {
            string saveSuffix = $"{profileGuid}{SAVE_SUFFIX}";
            return $"{SAVE_PREFIX}{saveSuffix}";
        }

        public void LoadFromJson(string loadFolder, uint profileGuid)
        {
            bool success = false;
            string path = loadFolder + "/" + GetSaveFilename(profileGuid);
            // A missing file, or text that does not parse to a JObject, leaves success false and
            // installs a fresh empty instance, so the previous profile's loadouts are never kept.
            if (File.Exists(path))
            {
                JObject data = JsonSerializationUtils.TryParse(FileUtils.ReadAllText(path));
                if (data != null)
                {
                    m_SaveInstance = PlayerLoadoutSaveInstance.FromJson(data);
                    success = true;
                }
                else
                {
                    Debug.LogError($"Couldn't obtain valid JObject from loadout save file \"{path}\".", gameObject);
                }
            }
            else
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.GAME_TAG, $"No loadout save file \"{path}\" exists.", gameObject);
            }

            if (!success)
            {
                m_SaveInstance = new PlayerLoadoutSaveInstance();
            }
        }

        public void SaveToJson(string saveFolder, uint profileGuid)
        {
            // Writes only if this manager recorded a change or an actor loadout reports one;
            // otherwise the call does nothing.
            if (m_HasChangedSinceLastSave || m_SaveInstance.GetHasChangedSinceLastSave())
            {
                string path = saveFolder + "/" + GetSaveFilename(profileGuid);
                var jObject = m_SaveInstance.ToJson() as JObject;
                FileUtils.SaveTextToFile(path, jObject.ToString());
                // Only the manager's flag is cleared here; this method does not reset the
                // loadouts' own change flags.
                m_HasChangedSinceLastSave = false;
            }
        }

        /// <summary>
        /// Returns the GUID assigned by the save instance and marks the data dirty.
        /// </summary>
        public uint AddActorLoadout(ActorInstance actorInstance, bool setIsCurrent, bool isHidden)
        {
            uint actorLoadoutGuid = m_SaveInstance.AddActorLoadout(actorInstance, setIsCurrent, isHidden);
            m_HasChangedSinceLastSave = true;
            return actorLoadoutGuid;
        }

        public void RemoveActorLoadout(ActorLoadout actorLoadout)
        {
            m_SaveInstance.RemoveActorLoadout(actorLoadout);
            m_HasChangedSinceLastSave = true;
        }

        public IReadOnlyList<ActorLoadout> GetActorLoadouts(string actorDataClassId, bool isHiddenValid)
        {
            return m_SaveInstance.GetActorLoadouts(actorDataClassId, isHiddenValid);
        }

        public ActorLoadout GetActorLoadout(uint actorLoadoutGuid)
        {
            return m_SaveInstance.GetActorLoadout(actorLoadoutGuid);
        }

        /// <summary>
        /// GUID 0 entries are skipped, so the party receives only the actors looked up in the actor
        /// library from non-zero GUIDs.
        /// </summary>
        public void AddPartyLoadout(List<uint> partyGuids)
        {
            var partyActors = new List<ActorInstance>();
            foreach(uint guid in partyGuids)
            {
                if(guid != 0)
                {
                    partyActors.Add(LibraryActors.Instance.GetLibraryElement(guid));
                }
            }

            m_SaveInstance.AddPartyLoadout(partyActors);
            m_HasChangedSinceLastSave = true;
        }

        public void AddPartyLoadout(IReadOnlyList<ActorInstance> partyActors)
        {
            m_SaveInstance.AddPartyLoadout(partyActors);
            m_HasChangedSinceLastSave = true;
        }

        public void RemovePartyLoadout(PartyLoadout partyLoadout)
        {
            m_SaveInstance.RemovePartyLoadout(partyLoadout);
            m_HasChangedSinceLastSave = true;
        }

        public IReadOnlyList<PartyLoadout> GetPartyLoadouts()
        {
            return m_SaveInstance.GetPartyLoadouts();
        }

        public PartyLoadout GetPartyLoadout(uint partyLoadoutGuid)
        {
            return m_SaveInstance.GetPartyLoadout(partyLoadoutGuid);
        }
    }
}
