/*
 * Holds the tutorial image resources, each named "t" followed by a tutorial event id, and checks
 * after each resource update that images and TutorialType instances match one to one by that id.
 * GetTutorialImageKey builds such a name, and PostUpdateResources reads the id back from each
 * resource's name. Each image must match some TutorialType, and each TutorialType must have an
 * image. A mismatch is only logged as an error, so loading goes on.
 */
using Assets.Code.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.Tutorial
{
    [CreateAssetMenu(fileName = "TutorialTypeImageDatabase", menuName = "TalbeVik/ResourceDatabase/Tutorial Type Image")]
    public class ResourceDatabaseTutorialTypeImage : ResourceDatabaseObject<ResourceTutorialTypeImage>
    {
        /// <summary>
        /// Builds the name an image resource must carry for a tutorial; for example, event id 12
        /// gives "t12", which getEventIdFromResource below turns back into 12.
        /// </summary>
        public static string GetTutorialImageKey(TutorialType tutorialType)
        {
            return string.Format("t{0}", tutorialType.m_eventId);
        }

        public override void PostUpdateResources()
        {
            // Ignores the first character of the name and parses the rest, so "t12" gives 12. If
            // parsing fails, the error is logged and TryParse leaves eventId at 0, so the resource
            // is then matched as event id 0.
            int getEventIdFromResource(ResourceTutorialTypeImage resource)
            {
                string resourceName = resource.name;
                if(!int.TryParse(resourceName.Substring(1), out int eventId))
                {
                    Debug.LogError("Couldn't parse tutorial event ID from ResourceTutorialTypeImage name \"" + resourceName + "\".");
                }
                return eventId;
            }

            base.PostUpdateResources();

            // We need to make sure we have a fully mirrored state here. Validate that the tutorial resources have
            // representation in the tutorial collection in both directions.

            IReadOnlyList<TutorialType> tutorialTypes = CustomEnum<TutorialType>.GetInstances();
            for (int i = 0; i < GetNumberOfResources(); i++)
            {
                ResourceTutorialTypeImage imageResource = GetResourceAtIndex(i);
                int imageResourceEventId = getEventIdFromResource(imageResource);

                // -1 means no TutorialType matched. The first TutorialType with the same event id
                // wins and the search stops there.
                int matchedTutorialTypeIndex = -1;
                for(int j = 0; j < tutorialTypes.Count; j++)
                {
                    if(tutorialTypes[j].m_eventId == imageResourceEventId)
                    {
                        matchedTutorialTypeIndex = j;
                        break;
                    }
                }
                
                if(matchedTutorialTypeIndex < 0)
                {
                    Debug.LogError("No matching TutorialType for ResourceTutorialTypeImage \"" + imageResource.name + "\".");
                }
            }

            // Second pass, the reverse direction: a TutorialType with no image is reported by its
            // name. Ids are parsed again for every pair, so a badly named resource logs its parse
            // error once for each TutorialType checked.
            for(int i = 0; i < tutorialTypes.Count; i++)
            {
                TutorialType tutorialType = tutorialTypes[i];

                ResourceTutorialTypeImage imageResourceMatch = null;
                for (int j = 0; j < GetNumberOfResources(); j++)
                {
                    ResourceTutorialTypeImage imageResource = GetResourceAtIndex(j);
                    int imageResourceEventId = getEventIdFromResource(imageResource);

                    if (imageResourceEventId == tutorialType.m_eventId)
                    {
                        imageResourceMatch = imageResource;
                        break;
                    }
                }

                if(imageResourceMatch == null)
                {
                    Debug.LogError("No matching ResourceTutorialTypeImage for TutorialType \"" + tutorialType.GetName() + "\".");
                }
            }
        }
    }
}
