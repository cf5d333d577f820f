/*
 * Fills an achievement library from a serialized text resource database. InitInternal walks the
 * resources by index, builds one definition from each resource's name and data, and adds them in
 * database order. GetResourceDatabase returns the same database.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Achievements
{
    public class LibraryAchievement : Library<string, AchievementDefinition>
    {
        [SerializeField] private ResourceDatabaseText m_resourceDatabase;

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_resourceDatabase;
        }

        protected override void InitInternal()
        {
            var numResources = m_resourceDatabase.GetNumberOfResources();
            for (var i = 0; i < numResources; i++)
            {
                var resource = m_resourceDatabase.GetResourceAtIndex(i);
                var achievementDef = new AchievementDefinition(resource.m_Name, resource.m_Data);
                AddLibraryElement(achievementDef);
            }
        }
    }
}
