/*
 * Gets a relationship's display name by passing its id straight to Localization as the key.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Affinity
{
    public static class AffinityRelationshipDescription
    {
        public static string GetName(string affinityRelationshipId)
        {
            return Localization.Instance.GetString(affinityRelationshipId, true);
        }
    }
}
