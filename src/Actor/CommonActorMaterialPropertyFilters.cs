/*
 * Name of the hero filter for actor material properties.
 */
namespace Assets.Code.Actor
{
    public static class CommonActorMaterialPropertyFilters
    {
        public const string FILTER_HERO = "hero";
    }
}
