/*
 * Builds the biome library at init, creating one initialized BiomeDefinition per text resource. It
 * exposes the library through a typed static property and can check whether a road event or route
 * id appears in more than one place across all biomes.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class LibraryBiome : Library<string, BiomeDefinition>
    {
        public static LibraryBiome LibraryBiomeInstance
        {
            // Casts the singleton registered for the base library type with "as", so the result is
            // null if that instance is not a LibraryBiome.
            get { return SingletonMonoBehaviour<Library<string, BiomeDefinition>>.s_instance as LibraryBiome; }
        }

        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            var resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for ( int i = 0; i < resourceCount; ++i )
            {
                var resourceData = m_ResourceDatabase.GetResourceAtIndex(i); 
                // Each definition takes the resource's name and data and is initialized before it
                // is added.
                BiomeDefinition def = new BiomeDefinition(resourceData.m_Name, resourceData.m_Data);
                def.Init();
                AddLibraryElement(def);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Counts matches among road events and routes across all biomes and stops once two are
        /// found. Two matches in one biome, for example a road event and a route with the same id,
        /// count as shared. An id with no matches logs an error and returns false.
        /// </summary>
        public bool GetIsRoadEventIdShared( string roadEventId)
        {
            int count = 0;
            for (int i = 0, n = GetNumberOfLibraryElements(); i < n; ++i)
            {
                BiomeDefinition biome = GetLibraryElementAtIndex(i);
                if (biome != null)
                {
                    foreach (var roadEvent in biome.RoadEvents)
                    {
                        if (roadEventId == roadEvent.m_Id)
                        {
                            ++count;
                        }
                    }
                    foreach (var route in biome.Routes)
                    {
                        if (roadEventId == route.m_Id)
                        {
                            ++count;
                        }
                    }
                }
                if (count >= 2)
                {
                    break;
                }
            }
            if (count == 0)
            {
                UnityEngine.Debug.LogError("Biome: Road Event / Route Id does not exist in any biome " + roadEventId);
            }
            return count >= 2;
        }

    }
}
