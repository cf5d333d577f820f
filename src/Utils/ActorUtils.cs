/*
 * Static helpers for combat actors. AddRim and ClearRim add and remove rim-lighting material
 * overrides on every material property block of an actor, tagged with a source object. The rim
 * colour override is kept per actor and source pair in a static dictionary, so ClearRim must get
 * the same pair to drop it. The actor lookups try the skin, weapon-kit and actor databases and
 * cast the result to the wanted interface. The AddPotentialActorIds overloads walk configurations,
 * resources, effects and buffs recursively, collecting every id string they reach into one shared
 * list. ParseEditorPrefEntry splits an actor-and-palette entry.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Condition;
using Assets.Code.Effect;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Torch;
using Assets.Code.Utils;
using Assets.Code.Rendering.MaterialPropertyBlocks;

namespace Assets.Code.Utils
{
	public static class ActorUtils
	{

		/// <summary>
		/// Extension on uint; any value other than LibraryActors.INVALID_ACTOR_GUID counts as
		/// valid.
		/// </summary>
		public static bool IsValid(this uint actorGuid)
		{
			return actorGuid != LibraryActors.INVALID_ACTOR_GUID;
		}
        /// <summary>
        /// These overrides are shared static instances. The rim colour is held in a separate
        /// override per actor and source, so setting it for one actor does not affect another.
        /// </summary>
        private static MaterialPropertyOverride m_MatPropOverride_RimFlip = new MaterialPropertyOverride("_RimFlip", 0f);
        private static MaterialPropertyOverride m_MatPropOverride_RimColour = new MaterialPropertyOverride("_RimColour", Color.white, MaterialPropertyBlendType.Override);
        private static MaterialPropertyOverride m_MatPropOverride_RimLightBlend = new MaterialPropertyOverride("_RimLight", 1f);
        private static MaterialPropertyOverride m_MatPropOverride_ColorTintColor = new MaterialPropertyOverride("_ColorTintColor", Color.white, MaterialPropertyBlendType.TopTwo);
        private static MaterialPropertyOverride m_MatPropOverride_Rim = new MaterialPropertyOverride("_RIM", true, true);
        private static MaterialPropertyOverride m_MatPropOverride_Flip_Rim = new MaterialPropertyOverride("_FLIP_RIM", true, true);
        /// <summary>
        /// Maps each actor and source object pair to its own rim colour override; an entry is
        /// created by GetRimColourOverride and lives until ClearRim is called with the same pair.
        /// </summary>
        private static Dictionary<KeyValuePair<CombatActorBhv, GameObject>, MaterialPropertyOverride> m_RimColourOverrides = new Dictionary<KeyValuePair<CombatActorBhv, GameObject>, MaterialPropertyOverride>();

        /// <summary>
        /// Returns the stored override for the pair, or creates one starting at white with Override
        /// blending, so repeated AddRim calls for a pair reuse and recolour the same object.
        /// </summary>
        private static MaterialPropertyOverride GetRimColourOverride(CombatActorBhv combatActor, GameObject sourceObject)
        {
            var key = new KeyValuePair<CombatActorBhv, GameObject>(combatActor, sourceObject);
            MaterialPropertyOverride rimColour;
            if (!m_RimColourOverrides.TryGetValue(key, out rimColour))
            {
                rimColour = new MaterialPropertyOverride("_RimColour", Color.white, MaterialPropertyBlendType.Override);
                m_RimColourOverrides[key] = rimColour;
            }
            return rimColour;
        }
        /// <summary>
        /// Every override added by AddRim uses this one priority value.
        /// </summary>
        private const int TURN_ORDER_RIM_PRIORITY = 8;
        /// <summary>
        /// Adds the rim overrides to each material property block of the actor, all tagged with
        /// sourceObject. Example: an actor not facing right gets Rim, its colour override set to
        /// enemyColor, RimLight and ColorTintColor. An actor facing right also gets RimFlip and
        /// Flip_Rim, and its colour ends up as userColor.
        /// </summary>
        public static void AddRim(CombatActorBhv combatActor, Color enemyColor, Color userColor, GameObject sourceObject)
        {
            foreach (var matPropBhv in combatActor.CachedActorBhv.MaterialPropertyBlocks)
            {
                if (combatActor.IsFacingRight)
				{
                    matPropBhv.AddOverride(m_MatPropOverride_RimFlip, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
                }
                // The colour is set on this actor's own override, just before it is added, so it
                // always matches this actor's facing.
                var rimColour = GetRimColourOverride(combatActor, sourceObject);
                rimColour.Color = enemyColor;
                if (combatActor.IsFacingRight)
                {
                    matPropBhv.AddOverride(m_MatPropOverride_Flip_Rim, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
                    
                    // This overwrites the enemyColor set just above, so enemyColor stays only for
                    // actors not facing right.
                    rimColour.Color = userColor;
                }
                matPropBhv.AddOverride(m_MatPropOverride_Rim, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
                matPropBhv.AddOverride(rimColour, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
                matPropBhv.AddOverride(m_MatPropOverride_RimLightBlend, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
                matPropBhv.AddOverride(m_MatPropOverride_ColorTintColor, TURN_ORDER_RIM_PRIORITY, sourceObject: sourceObject);
            }
        }

        /// <summary>
        /// Removes every rim override that AddRim registers under this source object from each
        /// material property block, including the pair's own colour override when one exists, and
        /// then forgets that pair.
        /// </summary>
        public static void ClearRim(CombatActorBhv combatActor, GameObject sourceObject)
        {
            var rimColourKey = new KeyValuePair<CombatActorBhv, GameObject>(combatActor, sourceObject);
            MaterialPropertyOverride rimColour;
            // TryGetValue leaves rimColour null when AddRim was never called for this pair, and
            // the null check below relies on that.
            m_RimColourOverrides.TryGetValue(rimColourKey, out rimColour);
			foreach (var matPropBhv in combatActor.CachedActorBhv.MaterialPropertyBlocks)
			{
				matPropBhv.RemoveOverride(m_MatPropOverride_RimFlip, sourceObject);
				matPropBhv.RemoveOverride(m_MatPropOverride_RimColour, sourceObject);
				if (rimColour != null)
				{
					matPropBhv.RemoveOverride(rimColour, sourceObject);
				}
				matPropBhv.RemoveOverride(m_MatPropOverride_RimLightBlend, sourceObject);
				matPropBhv.RemoveOverride(m_MatPropOverride_ColorTintColor, sourceObject);
				matPropBhv.RemoveOverride(m_MatPropOverride_Flip_Rim, sourceObject);
				matPropBhv.RemoveOverride(m_MatPropOverride_Rim, sourceObject);
            }
            // Dropping the entry means the next AddRim for this pair starts with a fresh colour
            // override.
            m_RimColourOverrides.Remove(rimColourKey);
        }

        /// <summary>
        /// The four public lookups share two generic helpers and differ only in the interface they
        /// ask for.
        /// </summary>
        public static IResourceActorAccessor GetActorAccessorById(string actorDataId)
        {
            return GetActorInterfaceById<IResourceActorAccessor>(actorDataId);
        }

        public static IResourceActorAccessor GetActorAccessorByActor(ActorInstance actor)
        {
            return GetActorInterfaceByActor<IResourceActorAccessor>(actor);
        }

        public static IResourceActorArt GetActorArtById(string actorDataId)
        {
            return GetActorInterfaceById<IResourceActorArt>(actorDataId);
        }

        public static IResourceActorArt GetActorArtByActor(ActorInstance actor)
        {
            return GetActorInterfaceByActor<IResourceActorArt>(actor);
        }

        /// <summary>
        /// Tries the skin database, then the weapon-kit database, then the actor database, stopping
        /// at the first non-null result. The resource is returned only if it implements T;
        /// otherwise the result is default(T), which is null for the interface types the public
        /// lookups use. Example: an id found only in the actor database passes through the first
        /// two lookups with null results.
        /// </summary>
        private static T GetActorInterfaceById<T>(string actorDataId) where T : INamedResourceActor
        {
            INamedResourceActor displayNameProvider = Singleton<ResourceDatabaseActorSkins>.Instance.GetResource(actorDataId);
            if (displayNameProvider == null)
            {
                displayNameProvider = Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetResource(actorDataId);
            }
            if (displayNameProvider == null)
            {
                displayNameProvider = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorDataId, true);
            }

            if (displayNameProvider is T)
            {
                return (T)displayNameProvider;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Unlike the id lookup, this picks exactly one database from what the actor has set: skin
        /// first, then weapon kit, then plain actor data. A failed lookup in the chosen database
        /// does not fall back to the next one.
        /// </summary>
        private static T GetActorInterfaceByActor<T>(ActorInstance actor) where T : INamedResourceActor
        {
            INamedResourceActor displayNameProvider;
            if (actor.HasActorSkinSet())
            {
                displayNameProvider = Singleton<ResourceDatabaseActorSkins>.Instance.GetResource(actor.ActorSkinId);
            }
            else if (actor.HasWeaponKitSet())
            {
                displayNameProvider = Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetResource(actor.ActorWeaponKitId);
            }
            else
            {
                displayNameProvider = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true);
            }

            if (displayNameProvider is T)
            {
                return (T)displayNameProvider;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Adds actorId to the list, then follows every id reachable from it. These are the actor
        /// resource's death class, starting, additional and act-out skills and riposte skill, plus
        /// the actor data class's external buffs and back and front death class ids. Each string
        /// found goes through this same method, so skill ids are added to the list as well.
        /// </summary>
        public static void AddPotentialActorIds(string actorId, ref List<string> outPotentialActorIds)
        {
            // Null ids are skipped, so unset references in the data can be passed straight in.
            if (actorId == null)
            {
                return;
            }

            // An id already in the list ends the walk here, which stops cycles between actors from
            // recursing forever and keeps this method from adding a duplicate.
            if (outPotentialActorIds.Contains(actorId))
            {
                return;
            }

            outPotentialActorIds.Add(actorId);
            ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorId, true);
            if (resourceActor != null)
            {
                if (resourceActor.m_DeathClassResource != null)
                {
                    AddPotentialActorIds(resourceActor.m_DeathClassResource.name, ref outPotentialActorIds);
                }

                foreach (var skill in resourceActor.m_StartingCombatSkills)
                {
                    AddPotentialActorIds(skill, ref outPotentialActorIds);
                }

                foreach (var skill in resourceActor.m_AdditionalCombatSkills)
                {
                    AddPotentialActorIds(skill, ref outPotentialActorIds);
                }

                foreach (var skill in resourceActor.m_ActOutSkills)
                {
                    AddPotentialActorIds(skill, ref outPotentialActorIds);
                }

                AddPotentialActorIds(resourceActor.m_RiposteSkill, ref outPotentialActorIds);
            }

            // The same id is also looked up in the ActorDataClass library; both lookups can find
            // data, and each one that does adds its own references.
            var actorData = SingletonMonoBehaviour<Library.Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorId);
            if (actorData != null)
            {
                AddPotentialActorIds(actorData.DataExternalBuffs, ref outPotentialActorIds);
                AddPotentialActorIds(actorData.m_DeathBackActorClassIds, ref outPotentialActorIds);
                AddPotentialActorIds(actorData.m_DeathFrontActorClassIds, ref outPotentialActorIds);
            }
        }

        /// <summary>
        /// Runs the single-id walk for each entry, sharing one list so that ids repeated across
        /// entries are skipped.
        /// </summary>
        public static void AddPotentialActorIds(IReadOnlyList<string> actorIds, ref List<string> outPotentialActorIds)
        {
            foreach (var actorId in actorIds)
            {
                AddPotentialActorIds(actorId, ref outPotentialActorIds);
            }
        }

        /// <summary>
        /// Starts the walk from every player and enemy actor id of a configuration; a null
        /// configuration adds nothing.
        /// </summary>
        public static void AddPotentialActorIds(BattleConfigurationDefinition battleConfiguration, ref List<string> outPotentialActorIds)
        {
            if (battleConfiguration != null)
            {
                foreach (var actorId in battleConfiguration.m_PlayerActors)
                {
                    AddPotentialActorIds(actorId, ref outPotentialActorIds);
                }

                foreach (var actorId in battleConfiguration.m_EnemyActors)
                {
                    AddPotentialActorIds(actorId, ref outPotentialActorIds);
                }
            }
        }


        /// <summary>
        /// Resolves the skill's id to its ActorDataSkill data and walks that skill's effects; a
        /// null skill or missing skill data adds nothing.
        /// </summary>
        public static void AddPotentialActorIds(ResourceSkillBase resourceSkillBase, ref List<string> outPotentialActorIds)
        {
            if (resourceSkillBase != null)
            {
                var skillData = SingletonMonoBehaviour<Library.Library<string, ActorDataSkill>>.Instance.GetLibraryElement(resourceSkillBase.GetSkillId());
                if (skillData != null)
                {
                    AddPotentialActorIds(skillData.ActorDataEffects, ref outPotentialActorIds);
                }
            }
        }

        public static void AddPotentialActorIds(DataExternalBuffs dataExternalBuffs, ref List<string> outPotentialActorIds)
        {
            if (dataExternalBuffs != null)
            {
                foreach (var buffDefinition in dataExternalBuffs.GetBuffs())
                {
                    AddPotentialActorIds(buffDefinition.ActorDataEffects, ref outPotentialActorIds);
                }
            }
        }

        /// <summary>
        /// Visits the source effects of every effect group and, when there are any, of every effect
        /// trigger, and passes each effect definition to the overload below.
        /// </summary>
        public static void AddPotentialActorIds(ActorDataEffects actorDataEffects, ref List<string> outPotentialActorIds)
        {
            if (actorDataEffects != null)
            {
                foreach (var effectGroup in actorDataEffects.EffectGroups)
                {
                    foreach (var sourceEffect in effectGroup.SourceEffects)
                    {
                        AddPotentialActorIds(sourceEffect.Definition, ref outPotentialActorIds);
                    }
                }

                if (actorDataEffects.ActorEffectTriggers != null)
                {
                    foreach (var actorEffectTrigger in actorDataEffects.ActorEffectTriggers)
                    {
                        foreach (var sourceEffect in actorEffectTrigger.SourceEffects)
                        {
                            AddPotentialActorIds(sourceEffect.Definition, ref outPotentialActorIds);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an effect's change-class and summon-class actor ids, but only when its party-class
        /// conditions are met with an empty calculation input. Only PARTY_CLASS conditions are
        /// evaluated. Those from AllConditions and from AnyConditions are combined the same way:
        /// each must have a met count above zero.
        /// </summary>
        public static void AddPotentialActorIds(EffectDefinition effectDefinition, ref List<string> outPotentialActorIds)
        {
            // Starting at true means an effect with no PARTY_CLASS condition always contributes
            // its ids.
            bool conditionsMet = true;

            foreach (var conditionDefinition in effectDefinition.AllConditions)
            {
                if (conditionDefinition.ConditionType == ConditionType.PARTY_CLASS)
                {
                    var input = new ConditionCalculation.Input(); // Don't care about context when determining potential actor ids.
                    conditionsMet &= ConditionCalculation.GetConditionMetCount(conditionDefinition, input) > 0;
                }
            }

            foreach (var conditionDefinition in effectDefinition.AnyConditions)
            {
                if (conditionDefinition.ConditionType == ConditionType.PARTY_CLASS)
                {
                    var input = new ConditionCalculation.Input(); // Don't care about context when determining potential actor ids.
                    conditionsMet &= ConditionCalculation.GetConditionMetCount(conditionDefinition, input) > 0;
                }
            }

            if (conditionsMet)
            {
                if (effectDefinition.m_ChangeClassActorId != null)
                {
                    AddPotentialActorIds(effectDefinition.m_ChangeClassActorId, ref outPotentialActorIds);
                }

                if (effectDefinition.m_SummonClassActorId != null)
                {
                    AddPotentialActorIds(effectDefinition.m_SummonClassActorId, ref outPotentialActorIds);
                }
            }
        }

        /// <summary>
        /// Walks the external buffs and the skill effects of every torch level in the group; a null
        /// group adds nothing.
        /// </summary>
        public static void AddPotentialActorIds(TorchLevelGroupDefinition torchLevelGroup, ref List<string> outPotentialActorIds)
        {
            if (torchLevelGroup != null)
            {
                foreach (var torchLevel in torchLevelGroup.TorchLevels)
                {
                    AddPotentialActorIds(torchLevel.ActorDataExternalBuffs, ref outPotentialActorIds);
                    AddPotentialActorIds(torchLevel.ActorDataSkillEffects, ref outPotentialActorIds);
                }
            }
        }

        /// <summary>
        /// Walks only the biome modifier's external buffs; a null modifier adds nothing.
        /// </summary>
        public static void AddPotentialActorIds(Map.Generation.Biome.BiomeModifierDefinition biomeModifier, ref List<string> outPotentialActorIds)
        {
            if (biomeModifier != null)
            {
                AddPotentialActorIds(biomeModifier.ActorDataExternalBuffs, ref outPotentialActorIds);
            }
        }

        /// <summary>
        /// Splits an entry such as "Hero(Red)" after RemoveWhitespace is applied. The text before
        /// the first '(' becomes actorDataId ("Hero"), and the palette id is read from inside the
        /// parentheses ("Red"). Without any '(', the whole entry is the actor id and paletteId is
        /// null.
        /// </summary>
        public static void ParseEditorPrefEntry(string entry, out string actorDataId, out string paletteId)
        {
            entry = StringUtils.RemoveWhitespace(entry);
            int firstParenIdx = entry.IndexOf('(');
            if (firstParenIdx == -1)
            {
                actorDataId = entry;
                paletteId = null;
            }
            else
            {
                actorDataId = entry.Substring(0, firstParenIdx);
                // The pattern takes the first run of characters other than '(' that is directly
                // followed by ')'; for "Hero(Red)" that is "Red". When no ')' follows, the match
                // fails and Value is an empty string, not null.
                Regex paletteIdRegex = new Regex(@"[^((]+(?=\))");
                paletteId = paletteIdRegex.Match(entry).Value;
            }
        }
	}
}
