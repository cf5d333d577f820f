/*
 * Builds FMOD path strings and event references for combat, reward and UI sounds by filling fixed
 * path templates with actor, skill, item, team or curio identifiers. Most builders format a path
 * and hand it to AudioEventUtils.MakeEventReference. A few return a preset reference from
 * AudioPathsBhv, or an override reference stored on the skill. Actor-specific paths share the
 * folder made by MakeActorPrefix, which needs the actor to be present in the actor library. The
 * prefix constants are also what AudioValidationUtils checks paths against.
 */
using FMODUnity;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using RedExternal;
using TMPro;

namespace Assets.Code.Audio
{
    public static class AudioPathUtils
    {
        public const string BANK_PREFIX = "bank:/";
        public const string BUS_PREFIX = "bus:/";
        public const string EVENT_PREFIX = "event:/";
        public const string SNAPSHOT_PREFIX = "snapshot:/";
        public const string VCA_PREFIX = "vca:/";

        public const string ACTOR_HURT_SUFFIX = "vo_hurt";

        /// <summary>
        /// Looks up the live actor by GUID and returns null if it is not in the library. The folder
        /// is "heroes" when the resource forces the hero path or the actor counts as a hero or
        /// ally, otherwise "monsters". The class id comes from the override resource when one is
        /// set. For a monster with class id C the result is "event:/actors/monsters/C/", and the
        /// trailing slash lets callers append a bare suffix.
        /// </summary>
        public static string MakeActorPrefix(uint actorGuid, ResourceActor resourceActor)
        {
            ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInst == null)
            {
                return null;
            }

            string subtype = (resourceActor.m_alwaysUseHeroSfxPath ||
                (AudioConditionUtils.IsHero(actorInst) || AudioConditionUtils.IsAlly(actorInst))) ?
                    "heroes" : "monsters";
            // Lets one resource reuse another resource's sound folder without changing its own
            // data class id.
            string classId = (resourceActor.m_overrideSfxSubpathResourceActor != null) ?
                resourceActor.m_overrideSfxSubpathResourceActor.DataClassId : resourceActor.DataClassId;

            return $"{EVENT_PREFIX}actors/{subtype}/{classId}/";
        }

        /// <summary>
        /// Produces the team token that is appended to status paths, for example in
        /// MakeBattleDotAddEvent.
        /// </summary>
        public static string MakeTeamString(bool onHeroesTeam)
        {
            return onHeroesTeam ? "ally" : "enemy";
        }

        public static EventReference MakeActorEventRef(uint actorGuid, string suffix, ResourceActor resourceActor)
        {
            return AudioEventUtils.MakeEventReference(MakeActorPrefix(actorGuid, resourceActor) + suffix);
        }

        /// <summary>
        /// The skill's override reference is returned only for the Use presentation and only when
        /// it is set. Every other case builds "{actor prefix}{skill audio id}_{presentation}". For
        /// example, Use with audio id S on a hero of class C gives "event:/actors/heroes/C/S_use".
        /// </summary>
        public static EventReference MakeActorSkillEventRef(uint actorGuid, ResourceSkillBase resourceSkill,
            SkillAudioPresentationType presentationType, ResourceActor resourceActor)
        {
            var overrideSfx = resourceSkill.m_UseSfxOverrideEventRef;
            if (presentationType == SkillAudioPresentationType.Use && !overrideSfx.IsNull)
            {
                return overrideSfx;
            }

            string actorPrefix = MakeActorPrefix(actorGuid, resourceActor);
            string skillId = resourceSkill.GetAudioId();
            // The enum name is lowercased so that it matches the lowercase path segment.
            string presentationString = presentationType.ToString().ToLowerInvariant();
            string path = $"{actorPrefix}{skillId}_{presentationString}";

            return AudioEventUtils.MakeEventReference(path);
        }

        public static EventReference MakeBattleCritEvent(bool isHero)
        {
            return isHero ? AudioPathsBhv.CritHero : AudioPathsBhv.CritEnemy;
        }

        public static EventReference MakeBattleComboEvent(bool isHero)
        {
            return isHero ? AudioPathsBhv.ComboEnemy : AudioPathsBhv.ComboHero;
        }

        /// <summary>
        /// A hit gives "event:/battle/riposte" and a miss gives "event:/battle/riposte_miss".
        /// </summary>
        public static EventReference MakeBattleRiposteEvent(bool isHit)
        {
            string hitString = isHit ? string.Empty : "_miss";
            return AudioEventUtils.MakeEventReference($"event:/battle/riposte{hitString}");
        }

        /// <summary>
        /// A hit plays the skill's own Use sound, so the skill override applies here as well. A
        /// miss falls back to the generic riposte miss event.
        /// </summary>
        public static EventReference MakeHeroStoryBattleRiposteEvent(uint actorGuid, ResourceSkillBase resourceSkill,
            bool isHit, ResourceActor resourceActor)
        {
            return isHit ?
                MakeActorSkillEventRef(actorGuid, resourceSkill, SkillAudioPresentationType.Use, resourceActor) :
                MakeBattleRiposteEvent(false);
        }

        public static string MakeBattleStatusEvent(string suffix)
        {
            return "event:/battle/status/" + suffix;
        }

        public static EventReference MakeBattleStatusEventRef(string suffix)
        {
            return AudioEventUtils.MakeEventReference(MakeBattleStatusEvent(suffix));
        }

        /// <summary>
        /// With id X and team "ally" the path is "event:/battle/status/Xonset_ally". A null team
        /// drops the suffix and gives "event:/battle/status/Xonset".
        /// </summary>
        public static EventReference MakeBattleDotAddEvent(string id, string teamString)
        {
            string basePath = MakeBattleStatusEvent($"{id}onset");
            var path = (teamString != null) ? $"{basePath}_{teamString}" : basePath;
            return AudioEventUtils.MakeEventReference(path);
        }

        /// <summary>
        /// Same scheme as the onset event but with "DOT", for example
        /// "event:/battle/status/XDOT_enemy".
        /// </summary>
        public static EventReference MakeBattleDotTickEvent(string id, string teamString)
        {
            string basePath = MakeBattleStatusEvent($"{id}DOT");
            var path = (teamString != null) ? $"{basePath}_{teamString}" : basePath;
            return AudioEventUtils.MakeEventReference(path);
        }

        /// <summary>
        /// A crit heal on the heroes' team gives "event:/battle/status/heal_ally_crit". A normal
        /// heal on the other team gives "heal_enemy".
        /// </summary>
        public static EventReference MakeBattleHealEvent(bool onHeroesTeam, bool isCrit)
        {
            const string basePath = "event:/battle/status/heal_{0}{1}";
            string teamString = MakeTeamString(onHeroesTeam);
            var path = string.Format(basePath, teamString, isCrit ? $"_crit" : string.Empty);
            return AudioEventUtils.MakeEventReference(path);
        }

        /// <summary>
        /// Diseases use the battle status sound and all other quirks use the journal update UI
        /// sound.
        /// </summary>
        public static EventReference MakeQuirkEvent(QuirkDefinition quirkDefinition)
        {
            string path = quirkDefinition.IsDisease ?
                "event:/battle/status/disease" : "event:/ui/inn/journal_quirk_update";
            return AudioEventUtils.MakeEventReference(path);
        }

        public static EventReference MakeCombatItemEvent(string skillId)
        {
            string path = $"event:/battle/combat_items/{skillId}";
            return AudioEventUtils.MakeEventReference(path);
        }

        public static EventReference MakeCombatTokenSkillEvent(ResourceSkillBase resourceSkill)
        {
            string skillId = resourceSkill.GetAudioId();
            string path = $"event:/battle/token_skills/{skillId}";
            return AudioEventUtils.MakeEventReference(path);
        }

        /// <summary>
        /// Returns an empty EventReference and logs a warning when the resource has no material
        /// type selected or it is NONE. A road event appends "_driving" to whichever path is built.
        /// </summary>
        public static EventReference MakeRewardItemEvent(ItemDefinition itemDefinition, bool isRoadEvent,
            ResourceItem itemResource)
        {
            var materialType = itemResource.m_materialType.GetSelection();
            if (materialType == null || materialType == ItemMaterialType.NONE)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Missing ItemMaterialType for \"{itemDefinition.m_id}\" audio.");
                return new EventReference();
            }

            string drivingString = isRoadEvent ? "_driving" : string.Empty;

            // A handful of reward material types require a non-standard base SFX file.
            string path;
            bool overridesLootSfx = !string.IsNullOrEmpty(materialType.m_sfxOverride);
            if (overridesLootSfx)
            {
                // The override replaces both the loot id and the material segment, for example
                // "event:/ui/rewards/take_O_general" for override O.
                path = $"event:/ui/rewards/take_{materialType.m_sfxOverride}_general{drivingString}";
            }
            else
            {
                ItemType itemType = itemDefinition.m_type;

                // If it's a "Profile" currency item and the material type does not
                // override the loot SFX, use the rest item SFX.
                if (itemType == ItemType.CURRENCY)
                {
                    const string profileSubTypeId = "profile";
                    const string deliverableSubTypeId = "deliverable";
                    ItemSubType itemSubType = itemDefinition.SubType;
                    // Both sub types are fetched from the library by fixed id. If either is absent
                    // the method logs an error and returns an empty reference rather than guessing
                    // a sound.
                    ItemSubType profileSubType = SingletonMonoBehaviour<Library<string, ItemSubType>>.Instance
                        .GetLibraryElement(profileSubTypeId);
                    ItemSubType deliverableSubType = SingletonMonoBehaviour<Library<string, ItemSubType>>.Instance
                        .GetLibraryElement(deliverableSubTypeId);
                    if (profileSubType == null || deliverableSubType == null)
                    {
                        Debug.LogError($"Couldn't find \"{profileSubTypeId}\" or \"{deliverableSubTypeId}\" item sub type for loot SFX.");
                        return new EventReference();
                    }

                    if (itemSubType == profileSubType || itemSubType == deliverableSubType)
                    {
                        RedDebug.Log(
                            TextBasedEditorPrefsBaseType.AUDIO_TAG,
                            $"Changed loot SFX for \"{itemDefinition.m_id}\" to use rest item type.");
                        // Only the local copy changes, so the item definition keeps its real type.
                        // The change just picks the REST loot audio id for the path.
                        itemType = ItemType.REST;
                    }
                }

                string lootAudioId = itemType.m_lootAudioId;
                string materialTypeString = materialType.ToString().ToLowerInvariant();
                // For loot id L and material M on a road event the path is
                // "event:/ui/rewards/take_L_m_driving", because the material name is lowercased.
                path = $"event:/ui/rewards/take_{lootAudioId}_{materialTypeString}{drivingString}";
            }

            return AudioEventUtils.MakeEventReference(path);
        }

        /// <summary>
        /// Formats the curio tag into "event:/ui/cosmic/engage_{tag}".
        /// </summary>
        public static EventReference MakeCurioStoryEngageEvent(string specificCurioTag)
        {
            var basePath = "event:/ui/cosmic/engage_{0}";
            var specificPath = string.Format(basePath, specificCurioTag);
            return AudioEventUtils.MakeEventReference(specificPath);
        }

        public static EventReference MakeDrivingUiEventRef(string suffix)
        {
            return AudioEventUtils.MakeEventReference($"event:/ui/driving/{suffix}");
        }

        /// <summary>
        /// Formats the actor data id into "event:/ui/node/hero_story_engage_{id}".
        /// </summary>
        public static EventReference MakeHeroStoryEngageEvent(string actorDataId)
        {
            const string basePath = "event:/ui/node/hero_story_engage_{0}";
            var specificPath = string.Format(basePath, actorDataId);
            return AudioEventUtils.MakeEventReference(specificPath);
        }

        /// <summary>
        /// Formats the actor data id into "event:/ui/hero_select/add_{id}".
        /// </summary>
        public static EventReference MakeHeroPartyAddEventRef(string actorDataId)
        {
            const string BASE_PATH = "event:/ui/hero_select/add_{0}";
            return AudioEventUtils.MakeEventReference(string.Format(BASE_PATH, actorDataId));
        }
    }
}
