/*
 * Builds the list of paths an actor class may choose: the class's default path, then each library
 * path that is unlocked and valid for that class, sorted by ascending m_OrderPriority. The path
 * named by the HERO_TEST_PATH editor pref skips the unlock checks and is given Int32.MinValue, so
 * it sorts ahead of every other path. A null class yields an empty list.
 */
using Assets.Code.Map.Generation.Row;
using Assets.Code.Library;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Actor
{
    ////////////////////////////////////////////////////////////////////////////////////

    public static class ActorPathCalculation
    {
        /// <summary>
        /// The default path is always first in the list, before any sorting. The default is added
        /// only when a class is given.
        /// </summary>
        public static List<ActorDataPath> GetActorDataPaths(ActorDataClass actorDataClass)
        {
            List<ActorDataPath> actorDataPaths = new List<ActorDataPath>();
            if (actorDataClass != null)
            {
                actorDataPaths.Add(actorDataClass.DefualtActorDataPath);
            }

            string testHeroPathId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.HERO_TEST_PATH);

            if (actorDataClass != null)
            {
                int numberOfPaths = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance
                    .GetNumberOfLibraryElements();
                for (int i = 0; i < numberOfPaths; ++i)
                {
                    ActorDataPath actorDataPath =
                        SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance
                            .GetLibraryElementAtIndex(i);

                    if (actorDataPath != null)
                    {
                        bool isValid = true;
                        // Only the test path skips the unlock checks, and it must still pass the
                        // class check below.
                        if (testHeroPathId != actorDataPath.Id)
                        {
                            isValid &= actorDataPath.GetHasUnlock();
                            isValid &= actorDataPath.GetIsUnlocked();
                        }

                        isValid &= actorDataPath.GetIsValidForActorDataClass(actorDataClass);

                        if (isValid)
                        {
                            actorDataPaths.Add(actorDataPath);
                        }
                    }
                }
            }

            if (actorDataPaths.Count > 0)
            {
                // Lower priority values come first. For example, paths with priorities 5 and 2
                // plus the test path sort as test path, 2, then 5.
                actorDataPaths.Sort((
                    ActorDataPath actorDataPathA,
                    ActorDataPath actorDataPathB
                ) =>
                {
                    int priorityA = actorDataPathA.m_OrderPriority;
                    if (actorDataPathA.Id == testHeroPathId)
                    {
                        priorityA = Int32.MinValue;
                    }

                    int priorityB = actorDataPathB.m_OrderPriority;
                    if (actorDataPathB.Id == testHeroPathId)
                    {
                        priorityB = Int32.MinValue;
                    }

                    return priorityA.CompareTo(priorityB);
                });
            }

            return actorDataPaths;
        }
    }
}
