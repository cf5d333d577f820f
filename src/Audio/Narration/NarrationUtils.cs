/*
 * Holds stateless helpers that the narration system uses to decide which occurrence scopes are
 * active, to build the tag lists that narration entries are matched against, and to classify
 * combats. Scope checks read AudioConditionUtils flags and whether singletons exist, and
 * GetActiveOccurrenceScopes gathers them into one array. The tag builders log and return null when
 * inputs are missing or unsuitable, so callers must handle a null list.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Boss;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Audio.Narration {
  public static class NarrationUtils {
    /// <summary>
    /// True only when a ProfileBhv exists and has a current profile; HasInstance is checked first
    /// so Instance is never read when there is none.
    /// </summary>
    public static bool IsProfileOccurrenceScopeActive() {
      return SingletonMonoBehaviour<ProfileBhv>.HasInstance() &&
             SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile() != null;
    }

    /// <summary>
    /// Any one of these screens counts as being inside a run.
    /// </summary>
    public static bool IsRunOccurrenceScopeActive() {
      return AudioConditionUtils.InDriving ||
             AudioConditionUtils.InHeroSelect ||
             AudioConditionUtils.InAltarOfHope ||
             AudioConditionUtils.InCombat ||
             AudioConditionUtils.InInn ||
             AudioConditionUtils.InEmbarkScene;
    }

    // The player needs to be driving or in combat and there needs to be a loaded biome.
    public static bool IsBiomeOccurrenceScopeActive() {
      // LoadedBiome is only read once driving or combat is already true.
      return (AudioConditionUtils.InDriving || AudioConditionUtils.InCombat) &&
             Map.MapMgrBhv.LoadedBiome.IsValid();
    }

    public static bool IsNodeOccurrenceScopeActive() {
      return AudioConditionUtils.InNode;
    }

    public static bool IsCombatOccurrenceScopeActive() {
      return AudioConditionUtils.InCombat;
    }

    public static bool IsInnOccurrenceScopeActive() {
      return AudioConditionUtils.InInn;
    }

    public static bool IsAltarOfHopeOccurrenceScopeActive() {
      return AudioConditionUtils.InAltarOfHope;
    }

    /// <summary>
    /// Builds a new array on each call, in a fixed order: profile, run, biome, node, combat, inn.
    /// For example, in combat with a profile and a loaded biome, the result is PROFILE, RUN, BIOME,
    /// COMBAT, plus NODE if InNode is also set.
    /// </summary>
    public static NarrationOccurrenceType[] GetActiveOccurrenceScopes() {
      List<NarrationOccurrenceType> scopes = new List<NarrationOccurrenceType>();

      if (IsProfileOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.PROFILE);
      }

      if (IsRunOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.RUN);
      }

      if (IsBiomeOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.BIOME);
      }

      if (IsNodeOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.NODE);
      }

      if (IsCombatOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.COMBAT);
      }

      if (IsInnOccurrenceScopeActive()) {
        scopes.Add(NarrationOccurrenceType.INN);
      }

      return scopes.ToArray();
    }

    // Convert studio narration event paths into a format that we can use for Auto Loc Keys.
    public static string GetSubtitlesLocKeyBase(string audioEventPath) {
      // A null or empty path gives null rather than an empty key.
      if (string.IsNullOrEmpty(audioEventPath)) {
        return null;
      }

      // Removes every event:/ prefix and turns each slash into an underscore, so event:/a/b
      // becomes a_b.
      string locKeyBase = audioEventPath.Replace("event:/", string.Empty).Replace('/', '_');
      return locKeyBase;
    }

    // This calculates how many tags we have in common with the check tag list.
    public static int GetNumberOfMatchingTags(IReadOnlyList<string> sourceTags, IReadOnlyList<string> checkTags) {
      // If either list is null or empty, the result is 0 and no loop runs.
      if (sourceTags.IsNullOrEmpty() || checkTags.IsNullOrEmpty()) {
        return 0;
      }

      // Counts the source tags that appear in checkTags at least once. The break keeps a repeated
      // check tag from counting twice, but a repeated source tag counts each time. Example: source
      // [a, b, a] with check [a, c] gives 2.
      int numberOfMatchingEntries = 0;
      foreach (string tag in sourceTags) {
        foreach (string checkTag in checkTags) {
          if (tag != checkTag) {
            continue;
          }

          numberOfMatchingEntries++;
          break;
        }
      }

      return numberOfMatchingEntries;
    }

    /// <summary>
    /// Returns true as soon as one entry of the given type accepts the tags. Returns false when the
    /// library has no entries of that type or none of them accept the tags.
    /// </summary>
    public static bool HasValidEntries(NarrationType narrationType,
                                       IReadOnlyList<string> tags                    ) {
      NarrationEntryDefinition[] entryDefs =
          LibraryNarrationEntry.GetEntriesOfType(narrationType);
      if (entryDefs.IsNullOrEmpty()) {
        return false;
      }

      foreach (NarrationEntryDefinition entryDef in entryDefs) {
        if (!entryDef.IsValidWithTags(tags)) {
          continue;
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// A null actor and any hero story combat are rejected before the hero/enemy test, so in a hero
    /// story even heroes get no combat narration.
    /// </summary>
    public static bool IsActorValidForCombatNarration(ActorInstance actorInstance) {
      if (actorInstance == null) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            "Missing ActorInstance for valid combat narration check.");
        return false;
      }

      if (AudioConditionUtils.IsHeroStoryCombat) {
        RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                     $"Combat narration for \"{actorInstance.ActorDataId}\" not allowed in hero story.");
        return false;
      }

      return AudioConditionUtils.IsHero(actorInstance) ||
             AudioConditionUtils.IsEnemy(actorInstance);
    }

    // Make a unique string hero story tag that can be checked against a narration entry's tags.
    public static IReadOnlyList<string> MakeHeroStoryTagsForNonCombat(string actorDataId,
                                                                       int chapterIndex     ) {
      if (string.IsNullOrEmpty(actorDataId)) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            "Missing actorDataId for hero story tag.");
        return null;
      }

      // chapterIndex is zero-based but the tag is one-based: actor id x with index 0 gives
      // x_chapter_1.
      string heroStoryTag = $"{actorDataId}_chapter_{chapterIndex + 1}";
      List<string> tags = new List<string> { heroStoryTag };
      return tags;
    }

    // Make a unique string hero story tag that can be checked against a narration entry's tags.
    public static IReadOnlyList<string> MakeHeroStoryTagsForCombat(CombatSource combatSource,
                                                                   string battleConfigId     ) {
      // For combat, the only tag is the battle config id. Sources other than STORY_HERO log a
      // warning and return null.
      if (combatSource != CombatSource.STORY_HERO) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            $"Can't make hero story narration tag since \"{battleConfigId}\" is not a hero story.");
        return null;
      }

      if (string.IsNullOrEmpty(battleConfigId)) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            "Missing battleConfigId for hero story narration tag.");
        return null;
      }

      List<string> tags = new List<string> { battleConfigId };
      return tags;
    }

    public static bool IsEndgameBossFight(CombatSource combatSource) {
      return combatSource == CombatSource.CATHEDRAL;
    }

    /// <summary>
    /// A boss fight is either the cathedral fight or the last battle of a dungeon config, meaning
    /// one with no next battle. battleConfigDef is only read for DUNGEON.
    /// </summary>
    public static bool IsBossFight(BattleConfigurationDefinition battleConfigDef,
                                   CombatSource combatSource                     ) {
      return IsEndgameBossFight(combatSource) ||
             (combatSource == CombatSource.DUNGEON &&
              !battleConfigDef.HasNextBattle);
    }

    public static bool IsStagecoachRepairFight(CombatSource combatSource) {
      return combatSource == CombatSource.REPAIR;
    }

    // Returns null if the properties aren't valid for setting narration tags.
    public static List<string> GetBossBattleNarrationTags(BiomeType biomeType,
                                                          CombatSource combatSource,
                                                          int battleIndex,
                                                          BattleConfigurationDefinition battleConfigDef     ) {
      // The checks run in order and each failure returns null: a valid biome, a non-null source, a
      // source of CATHEDRAL or DUNGEON, and a non-null battle config.
      if (!biomeType.IsValid()) {
        RedDebug
            .LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, "BiomeType is invalid for boss fight narration tags.");
        return null;
      }

      if (combatSource == null) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            "Missing CombatSource for boss fight narration tags.");
        return null;
      }

      if (combatSource != CombatSource.CATHEDRAL && combatSource != CombatSource.DUNGEON) {
        RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"{nameof(CombatSource)} \"{combatSource}\" cannot have boss fight narration tags.");
        return null;
      }

      if (battleConfigDef == null) {
        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            "Missing BattleConfigurationDefinition for boss fight narration tags.");
        return null;
      }

      // Looks up the biome definition by the biome type's name to get its group tag.
      BiomeDefinition biomeDef = SingletonMonoBehaviour<Library.Library<string, BiomeDefinition>>.Instance
                                                                                                 .GetLibraryElement(
                                                                                                      biomeType
                                                                                                         .GetName());
      // The base tags are the biome group tag and the lower-cased string form of the combat
      // source.
      List<string> bossBattleNarrationTags = new List<string> {
          biomeDef.m_BiomeGroupTag,
          combatSource.ToString().ToLowerInvariant()
      };

      // Add the boss definition id only to the endgame boss.
      if (IsEndgameBossFight(combatSource)) {
        // Cathedral fights also add the current run's boss id, so a missing RunBhv or RunManager
        // logs an error and returns null.
        if (!SingletonMonoBehaviour<RunBhv>.HasInstance()) {
          UnityEngine.Debug.LogError("Missing RunBhv for boss fight narration tags.");
          return null;
        }

        RunManager runManager = SingletonMonoBehaviour<RunBhv>.Instance.RunManager;

        if (runManager == null) {
          UnityEngine.Debug.LogError("Missing RunManager for boss fight narration tags.");
          return null;
        }

        BossDefinition bossDef = runManager.Boss;
        bossBattleNarrationTags.Add(bossDef.m_Id);
      }

      // Example: index 0 with a next battle adds first, and an index above 0 with no next battle
      // adds final. A single-battle config (index 0, no next battle) and any middle battle get
      // neither.
      bool isFirst = battleIndex == 0 &&
                     battleConfigDef.HasNextBattle;
      bool isFinal = battleIndex > 0 &&
                     !battleConfigDef.HasNextBattle;

      if (isFirst) {
        bossBattleNarrationTags.Add("first");
      } else if (isFinal) {
        bossBattleNarrationTags.Add("final");
      }

      return bossBattleNarrationTags;
    }

    /// <summary>
    /// NONE and the three valley types always allow narration. GAME_RESULTS allows it only when a
    /// MapMgrBhv exists and its first biome override condition is NOTHING_THEN_LORE. Any other
    /// value logs an error and returns false.
    /// </summary>
    public static bool IsNarrationGlobalEnabled(DisableNarrationType disableType) {
      if (disableType == DisableNarrationType.NONE) {
        return true;
      }

      if (disableType == DisableNarrationType.VALLEY_BRIDGE) {
        return true;
      }

      if (disableType == DisableNarrationType.VALLEY_GRAVEYARD) {
        return true;
      }

      if (disableType == DisableNarrationType.VALLEY_BARRICADE) {
        return true;
      }

      if (disableType == DisableNarrationType.GAME_RESULTS) {
        return SingletonMonoBehaviour<Map.MapMgrBhv>.HasInstance() &&
               SingletonMonoBehaviour<Map.MapMgrBhv>.Instance
                                                    .TryGetFirstBiomeOverrideConditionType(out Map.Generation.Overrides
                                                                                                  .MapOverrideConditionType
                                                                                                  conditionType) &&
               conditionType == Map.Generation.Overrides.MapOverrideConditionType.NOTHING_THEN_LORE;
      }

      UnityEngine.Debug.LogError(
          $"Unhandled {nameof(DisableNarrationType)} \"{disableType}\".");
      return false;
    }

    /// <summary>
    /// Builds the tag from the saved count in NarrationMgr, so a count of 2 gives completed_2.
    /// </summary>
    public static string GetCompletedValleyIntroBarricadeCountTag() {
      return $"completed_{SingletonMonoBehaviour<NarrationMgr>.Instance.SaveInstance.CompletedValleyBarricadeCount}";
    }
  }
}
