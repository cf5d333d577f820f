/*
 * Builds rich-text strings that describe a hero path: its localized name, an icon-plus-name form,
 * an italic flavour line and a full tooltip. All text comes from the Localization singleton.
 * Colors are written as {placeholder} tokens, and GetSubstitutedText replaces each token with a
 * value. The name's color depends on whether the path reports an unlock. GetDescriptionString
 * combines the other helpers into one tooltip. It then appends either a tooltip override string or
 * the path's buffs, effects and run goals, and substitutes placeholders once over the whole
 * result.
 */
using System.Text;
using Assets.Code.Buff;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    public static class ActorPathDescription
    {
        /// <summary>
        /// Looks up the path id in the ActorDataPath library singleton and passes the element to
        /// the overload below.
        /// </summary>
        public static string GetNameString(
            string actorDataPathId,
            string gender,
            bool addColor)
        {
            return GetNameString(SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(actorDataPathId), gender, addColor);
        }

        public static string GetNameString(
            ActorDataPath actorDataPath,
            string gender,
            bool addColor)
        {
            // The key is built from the path id, so an id of abc gives hero_path_name_abc. The
            // cascading lookup then resolves that key for the given gender, which is an empty
            // string when no actor is known.
            string locKey = LocalizationCascadingLookup.GetLocKey("hero_path_name_" + actorDataPath.Id, gender);

            string localizedText = Singleton<Localization>.Instance.GetString(locKey);

            if (addColor)
            {
                // Paths that report an unlock get the class_path color and all others get the
                // wanderer_path color. The placeholder is substituted here because this string can
                // be used on its own, without the final substitution in GetDescriptionString.
                if (actorDataPath.GetHasUnlock())
                {
                    localizedText = Singleton<Localization>.Instance.GetSubstitutedText("<color=#{class_path}>") + localizedText + "</color>";
                }
                else
                {
                    localizedText = Singleton<Localization>.Instance.GetSubstitutedText("<color=#{wanderer_path}>") + localizedText + "</color>";
                }
            }

            return localizedText;
        }

        public static string GetNameWithIconString(ActorDataPath actorDataPath, string gender)
        {
            string iconString = "<sprite name=\"icon_heroseal\" color=#6C7D9A>";

            // The icon gets the same class_path or wanderer_path color that GetNameString gives
            // the name, so the icon and the text always match.
            if (actorDataPath.GetHasUnlock())
            {
                iconString = Singleton<Localization>.Instance.GetSubstitutedText("<sprite name=\"icon_heroseal\" color=#{class_path}>");
            }
            else
            {
                iconString = Singleton<Localization>.Instance.GetSubstitutedText("<sprite name=\"icon_heroseal\" color=#{wanderer_path}>");
            }

            return iconString + GetNameString(actorDataPath, gender, true);
        }

        public static string GetFlavourText(ActorDataPath actorDataPath)
        {
            // The flavour key is hero_path_flavour_ plus the path id. It has no gender variant,
            // and the text is wrapped in italics.
            return $"<i>{Singleton<Localization>.Instance.GetString("hero_path_flavour_" + actorDataPath.Id)}</i>";
        }

        public static string GetDescriptionString(
            ActorDataPath actorDataPath,
            ActorInstance actorInstance = null,
            bool modifyQuoteLineHeight = true)
        {
            StringBuilder fullDescription = new StringBuilder();
            // Without an actor instance, both the gender and the class name below are empty
            // strings, so the tooltip still builds for a path shown with no actor.
            string localizationGender = actorInstance != null ? actorInstance.ActorDataClass.m_LocalizationGender : "";
            // The doubled braces survive interpolation as a literal {item_nameline} token. The
            // GetSubstitutedText call at the end resolves it along with every other token in the
            // builder.
            fullDescription.Append($"<size=120%><font=\"NDDunkelD-Bold SDF\"><color=#{{item_nameline}}>{GetNameString(actorDataPath, localizationGender, true)}</size></font></color>");
            fullDescription.AppendLine();
            
            //Class Path Name (NOT Class Name)
            string className = actorInstance != null ? ActorDescription.GetClassName(actorInstance) : "";
            // The localized label is used as a format string, and any {0} in it receives the class
            // name.
            fullDescription.Append($"<color=#{{item_discardline}}>{string.Format(Singleton<Localization>.Instance.GetString("character_sheet_class_path_tooltip_label"), className)}</color>");
            
            fullDescription.AppendLine();
            // When true, the flavour line is wrapped in a 35% line-height tag; callers pass false
            // to keep the default spacing.
            if (modifyQuoteLineHeight)
            {
                fullDescription.Append($"<line-height=35%><color=#{{path_verbose}}>{GetFlavourText(actorDataPath)}</color></line-height>");
            }
            else
            {
                fullDescription.Append($"<color=#{{path_verbose}}>{GetFlavourText(actorDataPath)}</color>");
            }

            // A non-null override replaces the buff, effect and run-goal sections entirely; only a
            // null result falls through to build them.
            string overrideText = Singleton<Localization>.Instance.TryGetString("hero_path_" + actorDataPath.Id + "_tooltip_override");
            if (overrideText != null)
            {
                fullDescription.AppendLine();
                fullDescription.Append(overrideText);
            }
            else
            {
                DataExternalBuffs dataExternalBuffs = actorDataPath.DataExternalBuffs;
                if (dataExternalBuffs != null)
                {
                    // Buff text is added only when it is non-empty, so buffs that describe to
                    // nothing add no blank line.
                    string buffDescriptions = BuffDescription.GetDescription(dataExternalBuffs.GetBuffs(), false);
                    if (!string.IsNullOrEmpty(buffDescriptions))
                    {
                        if (fullDescription.Length > 0)
                        {
                            fullDescription.AppendLine();
                        }
                        fullDescription.Append(buffDescriptions);
                    }
                }

                ActorDataEffects actorDataEffects = actorDataPath.ActorDataEffects;
                if (actorDataEffects != null)
                {
                    // The effects section always starts on a new line, even when its description
                    // comes back empty.
                    fullDescription.AppendLine();
                    string effectsDescription = ActorDataEffectDescription.GetDescription(actorDataEffects, null);
                    fullDescription.Append(effectsDescription);
                }

                ActorDataRunGoals actorDataRunGoals = actorDataPath.ActorDataRunGoals;
                if (actorDataRunGoals != null)
                {
                    // Passing true asks each run-goal description to include the candle bonus.
                    string runGoalString = GetRunGoalDescription(actorDataRunGoals, true);

                    if (!string.IsNullOrEmpty(runGoalString))
                    {
                        fullDescription.AppendLine();
                        fullDescription.Append(runGoalString);
                    }
                }
            }

            // Placeholders are resolved once over the finished string. Every {token} appended
            // above is substituted here, including any that appear inside the localized text.
            return Singleton<Localization>.Instance.GetSubstitutedText(fullDescription.ToString());
        }

        /// <summary>
        /// Joins the non-empty description of each source run goal with newlines, with no leading
        /// or trailing newline. It returns an empty string when there are no goals or when every
        /// goal describes to nothing.
        /// </summary>
        public static string GetRunGoalDescription(
            ActorDataRunGoals runGoals,
            bool addCandleBonus)
        {
            StringBuilder runGoalBuilder = new StringBuilder();
            foreach (Source.SourceDefinition<RunGoalDefinition> runGoal in runGoals.SourceRunGoals)
            {
                string description = RunGoalDescription.GetDescription(runGoal.Definition, addCandleBonus);
                if (!string.IsNullOrEmpty(description))
                {
                    if (runGoalBuilder.Length > 0)
                    {
                        runGoalBuilder.AppendLine();
                    }

                    runGoalBuilder.Append(description);
                }
            }
            return runGoalBuilder.ToString();
        }
        
    }
}
