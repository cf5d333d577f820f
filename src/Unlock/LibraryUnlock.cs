/*
 * Loads unlock definitions from text resources into a keyed library, and answers questions about
 * their requirement graph through static helpers on the shared instance. Each definition is built
 * from a resource's name and CSV data, then given Init so it can resolve its cost before it is
 * added. Objects implementing IUnlockable register through TrySetUnlockable, which binds them to
 * their definition and keeps them so GetUnlockables can later find every object tied to one unlock
 * id. The unlockable list is recreated on each init and dropped on destroy, so registration has to
 * happen between the two.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Unlock
{
    public class LibraryUnlock : Library<string, UnlockDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        private List<IUnlockable> m_Unlockables;

        protected override void InitInternal()
        {
            m_Unlockables = new List<IUnlockable>();
            for(int index = 0, count = m_ResourceDatabase.GetNumberOfResources(); index < count; index++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(index);
                UnlockDefinition unlockDefinition = new UnlockDefinition(resourceText.m_Name, resourceText.m_Data);
                // Init resolves the cost definition, so the cost library must already be loaded
                // when this library initialises.
                unlockDefinition.Init();
                AddLibraryElement(unlockDefinition);
            }
        }

        protected override void DestroyInternal()
        {
            base.DestroyInternal();
            m_Unlockables = null;
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Reverse lookup: scans every definition and returns those that list requirementId among
        /// their requirements, so its cost grows with the size of the library.
        /// </summary>
        public static IReadOnlyList<UnlockDefinition> GetUnlocksFromRequirementId(string requirementId)
        {
            return LibraryUnlock.s_instance.GetLibraryElements((unlockDefinition) =>
            {
                return unlockDefinition.RequirementIds.Contains(requirementId);
            });
        }

        public static bool GetIsUnlockId(string unlockId)
        {
            // An id counts when it names a definition or when some definition requires it, so a
            // requirement id with no definition of its own still returns true.
            return LibraryUnlock.s_instance.GetLibraryElement(unlockId) != null ||
                   GetUnlocksFromRequirementId(unlockId).Count > 0;
        }

        /// <summary>
        /// Counts the unlock itself plus, recursively, everything it requires; ids without a
        /// definition add 0. A shared requirement is counted once per path: if A needs B and C and
        /// both need D, then D gives 1, B and C give 2 each, and A gives 5.
        /// </summary>
        public static int GetNumberOfRequiredUnlocks(string unlockId)
        {
            int result = 0;

            UnlockDefinition unlockDefinition = LibraryUnlock.s_instance.GetLibraryElement(unlockId);
            if(unlockDefinition != null)
            {
                foreach(string requirementId in unlockDefinition.RequirementIds)
                {
                    result += GetNumberOfRequiredUnlocks(requirementId);
                }
                result += 1;
            }

            return result;
        }

        public static string GetRootRequirementId(string unlockId)
        {
            string result = null;

            UnlockDefinition unlockDefinition = LibraryUnlock.s_instance.GetLibraryElement(unlockId);
            if(unlockDefinition != null && unlockDefinition.RequirementIds.Count > 0)
            {
                // Follows a chain of single requirements to its end. If A needs B, B needs C and C
                // needs nothing, then C returns null, B falls back to C, and A returns C; an id
                // with no requirements or no definition returns null.
                if(unlockDefinition.RequirementIds.Count == 1)
                {
                    string requirementId = unlockDefinition.RequirementIds.First();
                    result = GetRootRequirementId(requirementId);
                    if(result == null)
                    {
                        result = requirementId;
                    }
                }
                else
                {
                    Debug.LogError("Unlock: [" + unlockId + "] Unsuported lookup of root unlock with multiple requirement ids");
                }
            }
            
            return result;
        }

        public static LibraryUnlock LibraryUnlockInstance => LibraryUnlock.s_instance as LibraryUnlock;

        /// <summary>
        /// Binds the unlockable only when its unlock id resolves; otherwise it is neither bound nor
        /// registered, and false is returned.
        /// </summary>
        public bool TrySetUnlockable(IUnlockable unlockable)
        {
            bool result = false;
            UnlockDefinition unlockDefinition = GetLibraryElement(unlockable.GetUnlockId());
            if(unlockDefinition != null)
            {
                unlockable.SetUnlock(unlockDefinition);
                m_Unlockables.Add(unlockable);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Linear scan by string equality that builds a new list on each call; an unknown id gives
        /// an empty list, and an object registered twice appears twice.
        /// </summary>
        public List<IUnlockable> GetUnlockables(string unlockId)
        {
            List<IUnlockable> unlockables = new List<IUnlockable>();
            foreach(IUnlockable unlockable in m_Unlockables)
            {
                if(unlockable.GetUnlockId() == unlockId)
                {
                    unlockables.Add(unlockable);
                }
            }
            return unlockables;
        }
    }
}
