/*
 * Produces the display text naming where an effect came from by branching on SourceType and
 * handing sourceId to the matching description helper. Item-like types share one branch, and the
 * class branch falls back to generic hero or enemy text. The run branch replaces its generic text
 * with an unlock's title and description. Every type without its own branch reads a localization
 * key built from the type's name.
 */
using UnityEngine;
using Assets.Code.Token;
using Assets.Code.Quirk;
using Assets.Code.Affinity;
using Assets.Code.Inn;
using Assets.Code.Skill;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Actor;
using Assets.Code.Utils;
using Assets.Code.Unlock;

namespace Assets.Code.Source
{
    public static class SourceDescription
    {
        //////////
		public static string GetSourceDescription(SourceType sourceType, string sourceId, string gender, bool isHero = true)
        {
            string sourceDescription;
            // INVENTORY, TRINKET and REST_ITEM all take their text from the item title.
            if(sourceType == SourceType.INVENTORY || sourceType == SourceType.TRINKET || sourceType == SourceType.REST_ITEM)
            {
                sourceDescription = ItemDescription.GetTitle(sourceId);
            }
            else if(sourceType == SourceType.TOKEN)
            {
                sourceDescription = TokenDescription.GetNameString(sourceId);
            }
            else if(sourceType == SourceType.QUIRK)
            {
                sourceDescription = QuirkDescription.GetNameString(sourceId, gender);
            }
            else if(sourceType == SourceType.RELATIONSHIP)
            {
                sourceDescription = AffinityRelationshipDescription.GetName(sourceId);
            }
            else if(sourceType == SourceType.INN)
            {
                sourceDescription = InnDescription.GetInnTitle(sourceId, false);
            }
            else if(sourceType == SourceType.SKILL_BUFF)
            {
                sourceDescription = SkillDescription.GetNameText(sourceId);
            }
            else if(sourceType == SourceType.SKILL_ACTOR)
            {
                sourceDescription = ActorDescription.GetClassName(sourceId);
            }
            else if(sourceType == SourceType.CLASS)
            {
                // Looks up the class-specific key first; for sourceId "x" that key is
                // pop_text_token_class_x_source. When that gives null or empty, the generic hero
                // or enemy key is used, chosen by isHero.
                sourceDescription = Singleton<Localization>.Instance.TryGetString("pop_text_token_class_"+sourceId+"_source", false);
                if(string.IsNullOrEmpty(sourceDescription))
                {
                    if(isHero)
                    {
                        sourceDescription = Singleton<Localization>.Instance.TryGetString("pop_text_token_class_hero_source", false);
                    }
                    else
                    {
                        sourceDescription = Singleton<Localization>.Instance.TryGetString("pop_text_token_class_enemy_source", false);
                    }
                }
            }
            else if(sourceType == SourceType.STATUS)
            {
                // No fallback here: the result is whatever TryGetString returns for status_ plus
                // the id.
                string sourceText = "status_"+sourceId;
                sourceDescription = Singleton<Localization>.Instance.TryGetString(sourceText, false);
            }
            else if(sourceType == SourceType.RUN)
            {
                string sourceText = "source_" + sourceType.GetName();
                sourceDescription = Singleton<Localization>.Instance.TryGetString(sourceText);
                // add unlock upgrade title and description
                UnlockDefinition unlockDefinition = SingletonMonoBehaviour<Library.Library<string, UnlockDefinition>>.Instance.GetLibraryElement(sourceId);
                if(unlockDefinition != null)
                {
                    // The size, font and color rich-text tags style the title line. The
                    // {item_nameline} placeholder is left in the string for GetSubstitutedText on
                    // the next line to process.
                    sourceDescription = "<size=135%><font=\"NDDunkelD-Bold SDF\"><color=#{item_nameline}>"+Singleton<Localization>.Instance.GetString("upgrade_track_"+unlockDefinition.m_Id+"_title", true) + "</font></color></size>\n"+ UnlockDescription.GetDescriptionString(unlockDefinition);
                    sourceDescription = Singleton<Localization>.Instance.GetSubstitutedText(sourceDescription);
                }
            }
            else if(sourceType == SourceType.PATH)
            {
                sourceDescription = ActorPathDescription.GetNameString(sourceId, gender, false);
            }
            else
            {
                // Default for every type without its own branch, such as DEATH or TORCH.
                string sourceText = "source_" + sourceType.GetName();
                sourceDescription = Singleton<Localization>.Instance.TryGetString(sourceText);
            }

            return sourceDescription;
        }
    }
}
