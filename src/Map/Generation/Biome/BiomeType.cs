/*
 * Lists the biome types as custom-enum values, each paired with a subtype. There are two START
 * types, four TYPICAL, one OPTIONAL and five END, plus INVALID, which has no subtype.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeType : CustomEnum<BiomeType>
    {
        /// <summary>
        /// Read by BiomeScaffold.CreateBiome to detect START biomes. It is null only for INVALID.
        /// </summary>
        public readonly BiomeSubType m_SubType;

        [StaticInitializer]
        public static readonly BiomeType VALLEY = new BiomeType( "Valley",      BiomeSubType.START );
        public static readonly BiomeType VALLEY_INTRO = new BiomeType( "ValleyIntro", BiomeSubType.START );

        public static readonly BiomeType CITY   = new BiomeType( "City",        BiomeSubType.TYPICAL );
        public static readonly BiomeType FARM   = new BiomeType( "Farm",        BiomeSubType.TYPICAL );
        public static readonly BiomeType FOREST = new BiomeType( "Forest",       BiomeSubType.TYPICAL );
        public static readonly BiomeType COAST  = new BiomeType( "Coast",       BiomeSubType.TYPICAL );

        public static readonly BiomeType CAVE   = new BiomeType( "Cave",        BiomeSubType.OPTIONAL );
        
        public static readonly BiomeType MOUNTAIN_BRAIN   = new BiomeType( "MountainBrain",   BiomeSubType.END );
        public static readonly BiomeType MOUNTAIN_LUNGS   = new BiomeType( "MountainLungs",   BiomeSubType.END );
        public static readonly BiomeType MOUNTAIN_EYES    = new BiomeType( "MountainEyes",    BiomeSubType.END );
        public static readonly BiomeType MOUNTAIN_ARMS    = new BiomeType( "MountainArms",    BiomeSubType.END );
        public static readonly BiomeType MOUNTAIN_BODY    = new BiomeType( "MountainBody",    BiomeSubType.END );

        /// <summary>
        /// SelectionBiomeType.FromJson falls back to this value for unknown names, and its
        /// m_SubType is null.
        /// </summary>
        public static readonly BiomeType INVALID = new BiomeType( "Invalid", null );

        private BiomeType(string name, BiomeSubType subtype ) : base(name)
        {
            m_SubType = subtype;
        }

        /// <summary>
        /// Compares against the single INVALID instance by reference.
        /// </summary>
        public bool IsValid()
        {
            return this != INVALID;
        }
    }
}
