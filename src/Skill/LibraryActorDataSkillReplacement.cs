/*
 * Library of ActorDataSkillReplacement containers built from CSV; the base class gets a factory
 * that passes each parse id and CSV text to the parsing constructor.
 */
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Skill
{
    public class LibraryActorDataSkillReplacement : LibraryDataContainerCsv<ActorDataSkillReplacement>
    {
        //////////
        public LibraryActorDataSkillReplacement() :
            base(
                delegate (string parseId, string csvText)
                {
                    return new ActorDataSkillReplacement(parseId, csvText);
                }
                )
        {
        }
    }
}
