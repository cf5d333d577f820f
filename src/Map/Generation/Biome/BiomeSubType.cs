/*
 * Defines the four biome subtypes as named custom-enum values, with lowercased names, that
 * BiomeType attaches to each biome.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
namespace Assets.Code.Map.Generation.Biome
{
    public class BiomeSubType : CustomEnum<BiomeSubType>
    {
        [StaticInitializer]
        public static readonly BiomeSubType START = new BiomeSubType( "START".ToLowerInvariant() );
        public static readonly BiomeSubType TYPICAL = new BiomeSubType( "TYPICAL".ToLowerInvariant() );
        public static readonly BiomeSubType OPTIONAL = new BiomeSubType( "OPTIONAL".ToLowerInvariant() );
        public static readonly BiomeSubType END = new BiomeSubType( "END".ToLowerInvariant() );

        public BiomeSubType(string name) : base(name)
        {
        }
    }
}
