/*
 * Fills a string-keyed library of stage coach skin definitions. The entries come from text
 * resources: each resource's name and data build one definition, which is initialized and added.
 * After all resources are loaded, the whole library is sorted once.
 */
using System;
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    public class LibraryStageCoachSkin
        : Library<string, StageCoachSkinDefinition>
    {
        public Assets.Code.Resource.ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            // Skins are ordered by unlock id, and by m_Id when the unlock ids are equal. If either
            // unlock id is null the pair compares as 0, so those skins get no defined place
            // relative to the others.
            static int StageCoachSkinSortComparison(StageCoachSkinDefinition stageCoachSkinA,
                StageCoachSkinDefinition stageCoachSkinB)
            {
                int returnValue = 0;

                if (stageCoachSkinA.m_UnlockId != null && stageCoachSkinB.m_UnlockId != null)
                {
                    if (stageCoachSkinA.m_UnlockId == stageCoachSkinB.m_UnlockId)
                    {
                        returnValue = stageCoachSkinA.m_Id.CompareTo(stageCoachSkinB.m_Id);
                    }
                    else
                    {
                        returnValue = stageCoachSkinA.m_UnlockId.CompareTo(stageCoachSkinB.m_UnlockId);
                    }
                }

                return returnValue;
            }

            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numberOfResources; i++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                var stageCoachSkinDefnitiion = new StageCoachSkinDefinition(resourceText.m_Name, resourceText.m_Data);
                stageCoachSkinDefnitiion.Init();
                AddLibraryElement(stageCoachSkinDefnitiion);
            }

            SortLibraryElements(StageCoachSkinSortComparison);
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
