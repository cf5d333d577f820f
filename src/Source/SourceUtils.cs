/*
 * Resolves a source to a concrete library definition, with each method accepting exactly one
 * source type and returning null for every other type.
 */
using Assets.Code.Utils;
using Assets.Code.Actor;
using Assets.Code.Item;
using Assets.Code.Unlock;
using Assets.Code.Affinity;
using Assets.Code.Inn;
using Assets.Code.Skill;

namespace Assets.Code.Source
{
    public static class SourceUtils
    {
        //////////
        public static ActorDataSkill GetActorDataSkill(SourceType sourceType, string sourceId)
        {
            ActorDataSkill actorDataSkill = null;

            // Only SKILL resolves; SKILL_ACTOR and SKILL_BUFF give null.
            if (sourceType == SourceType.SKILL)
            {
                actorDataSkill = SingletonMonoBehaviour<Library.Library<string, ActorDataSkill>>.Instance.GetLibraryElement(sourceId);
            }

            return actorDataSkill;
        }

        //////////
        public static ItemDefinition GetItemDefinition(SourceType sourceType, string sourceId)
        {
            ItemDefinition itemDefinition = null;

            // Only REST_ITEM resolves, even though SourceDescription also treats INVENTORY and
            // TRINKET as items.
            if (sourceType == SourceType.REST_ITEM)
            {
                itemDefinition = SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElement(sourceId);
            }

            return itemDefinition;
        }
    }
}
