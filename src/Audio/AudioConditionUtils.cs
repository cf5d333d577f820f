/*
 * Answers yes-or-no questions about the current game state and about actors, for audio and
 * narration logic to branch on. Mode checks compare GameModeMgr.CurrentMode, and the results
 * checks also read the mode before it from GameModeMgr. Actor checks come in pairs: the uint
 * overload looks the actor up in the ActorInstance library, logs a warning and returns false when
 * it is missing, and otherwise defers to the ActorInstance overload, which reads the actor's
 * active tags. IsEnemy combines the other actor checks, and the battle checks read configuration
 * definitions and the music manager's final boss id. No state is kept between calls.
 */
using Assets.Code.Actor;
using Assets.Code.Audio.Music;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;

namespace Assets.Code.Audio
{
    public static class AudioConditionUtils
    {
        /// <summary>
        /// Requires driving mode and a map manager that exists and reports itself playable; because
        /// &amp;&amp; short-circuits, Instance is read only after HasInstance returned true.
        /// </summary>
        public static bool InDriving => GameModeMgr.CurrentMode == GameModeType.DRIVING &&
            SingletonMonoBehaviour<MapMgrBhv>.HasInstance() && SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable();

        /// <summary>
        /// Both biome checks build on InDriving, so they are false outside driving even when the
        /// active biome's sub type matches; START and END are the only sub types told apart here.
        /// </summary>
        public static bool IsDrivingInValley => InDriving && RunBhv.ActiveBiome.m_SubType == BiomeSubType.START;

        public static bool IsDrivingInMountain => InDriving && RunBhv.ActiveBiome.m_SubType == BiomeSubType.END;

        /// <summary>
        /// True only on biome row index 0 while driving in the START sub type; the map manager is
        /// read without its own HasInstance check because IsDrivingInValley already required one.
        /// </summary>
        public static bool IsDrivingBeforeHomestead => IsDrivingInValley && SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCurrentBiomeRowIndex() == 0;

        public static bool InHeroSelect => GameModeMgr.CurrentMode == GameModeType.HERO_SELECT;

        public static bool InAltarOfHope => GameModeMgr.CurrentMode == GameModeType.ALTAR_OF_HOPE;

        public static bool InCombat => GameModeMgr.CurrentMode == GameModeType.COMBAT;

        public static bool InInn => GameModeMgr.CurrentMode == GameModeType.INN;

        public static bool InEmbarkScene => GameModeMgr.CurrentMode == GameModeType.EMBARK;

        /// <summary>
        /// Driving plus at least one of six common UI screens being active; the screens are tested
        /// in order and the first active one ends the test.
        /// </summary>
        public static bool InNode => InDriving && (CommonUiBhv.Instance.IsAnyStoreActive || CommonUiBhv.Instance.IsEnterNodeScreenActive ||
                CommonUiBhv.Instance.IsGameResultsActive || CommonUiBhv.Instance.IsHospitalActive || CommonUiBhv.Instance.IsLootActive || CommonUiBhv.Instance.IsStoryScreenActive);

        /// <summary>
        /// Reads the run's combat scenario and is true only when it was loaded from a hero story; a
        /// missing run or a null scenario logs a warning and gives false instead of throwing.
        /// </summary>
        public static bool IsHeroStoryCombat
        {
            get
            {
                if (!SingletonMonoBehaviour<RunBhv>.HasInstance())
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing {nameof(CampaignBhv)} for hero story combat narration check.");
                    return false;
                }

                CombatScenarioData runBhvCombatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
                if (runBhvCombatScenarioData == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing {nameof(CombatScenarioData)} for hero story combat narration check.");
                    return false;
                }

                return runBhvCombatScenarioData.m_LoadedFrom == CombatSource.STORY_HERO;
            }
        }

        /// <summary>
        /// Same guards and warnings as IsHeroStoryCombat, matching the WARLORD source instead.
        /// </summary>
        public static bool IsWarlordCombat
        {
            get
            {
                if (!SingletonMonoBehaviour<RunBhv>.HasInstance())
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing {nameof(CampaignBhv)} for warlord combat narration check.");
                    return false;
                }

                CombatScenarioData runBhvCombatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
                if (runBhvCombatScenarioData == null)
                {
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Missing {nameof(CombatScenarioData)} for warlord combat narration check.");
                    return false;
                }

                return runBhvCombatScenarioData.m_LoadedFrom == CombatSource.WARLORD;
            }
        }

        /// <summary>
        /// True only in results mode when the mode before it was combat and that combat came from a
        /// hero story; IsHeroStoryCombat is evaluated last, so its warnings can appear only after
        /// both mode tests passed.
        /// </summary>
        public static bool IsHeroStoryCombatResults
        {
            get
            {
                GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
                return GameModeMgr.CurrentMode == GameModeType.RESULTS && previousMode == GameModeType.COMBAT && IsHeroStoryCombat;
            }
        }

        /// <summary>
        /// Unlike the combat variant, the scenario source is not checked: any results screen
        /// reached from the hero story intro or from driving counts.
        /// </summary>
        public static bool IsHeroStoryNonCombatResults
        {
            get
            {
                GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
                return GameModeMgr.CurrentMode == GameModeType.RESULTS && (previousMode == GameModeType.HERO_STORY_INTRO || previousMode == GameModeType.DRIVING);
            }
        }

        /// <summary>
        /// Warlord counterpart of IsHeroStoryCombatResults, with the same order of checks.
        /// </summary>
        public static bool IsWarlordCombatResults
        {
            get
            {
                GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
                return GameModeMgr.CurrentMode == GameModeType.RESULTS && previousMode == GameModeType.COMBAT && IsWarlordCombat;
            }
        }

        /// <summary>
        /// False with no map manager instance; otherwise true only when the campaign's last run
        /// score exists and reports a victory, so a campaign with no recorded score gives false.
        /// </summary>
        public static bool IsPreviousRunVictory
        {
            get
            {
                if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
                {
                    return false;
                }

                Game.ScoreInstance scoreInstance = SingletonMonoBehaviour<CampaignBhv>.Instance.LastRunScore;
                return scoreInstance != null && scoreInstance.GetIsVictory();
            }
        }

        /// <summary>
        /// An actor with no data class counts as a corpse, as does one whose battle is marked
        /// complete; for example, null data gives true without reading any flag.
        /// </summary>
        public static bool IsCorpse(ActorInstance actorInstance)
        {
            ActorDataClass actorDataClass = actorInstance.ActorDataClass;
            return actorDataClass == null || actorDataClass.m_IsBattleComplete;
        }

        /// <summary>
        /// A missing actor logs a warning and gives false, so an unknown guid is never reported as
        /// a corpse.
        /// </summary>
        public static bool IsCorpse(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get corpse actor {actorGuid}.");
                return false;
            }

            return IsCorpse(actorInstance);
        }

        /// <summary>
        /// Matches either of two tags; a null tag list logs a warning and yields false, the same
        /// way the ally, prop and spectre checks treat it.
        /// </summary>
        public static bool IsHero(ActorInstance actorInstance)
        {
            IReadOnlyList<string> actorTags = actorInstance.GetActiveTags();
            if (actorTags == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get tags for \"{actorInstance.ActorName}\".");
                return false;
            }

            return actorTags.Contains("hero") || actorTags.Contains("hero_story");
        }

        public static bool IsHero(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get actor {actorGuid}.");
                return false;
            }

            return IsHero(actorInstance);
        }

        public static bool IsAlly(ActorInstance actorInstance)
        {
            IReadOnlyList<string> actorTags = actorInstance.GetActiveTags();
            if (actorTags == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get tags for \"{actorInstance.ActorName}\".");
                return false;
            }

            return actorTags.Contains("friendly");
        }

        public static bool IsAlly(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get ally actor {actorGuid}.");
                return false;
            }

            return IsAlly(actorInstance);
        }

        /// <summary>
        /// Decided by one tag alone, so any actor carrying it passes whatever its other tags are.
        /// </summary>
        public static bool IsFinalBossSpectre(ActorInstance actorInstance)
        {
            IReadOnlyList<string> actorTags = actorInstance.GetActiveTags();
            if (actorTags == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get tags for \"{actorInstance.ActorName}\".");
                return false;
            }

            return actorTags.Contains("god_failure");
        }

        public static bool IsFinalBossSpectre(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get spectre actor {actorGuid}.");
                return false;
            }

            return IsFinalBossSpectre(actorInstance);
        }

        /// <summary>
        /// Rules out heroes, allies, props and corpses in that order and treats everything left as
        /// an enemy. An actor with a null tag list fails all three tag checks, logging three
        /// warnings, and is then judged only by the corpse test, so with battle data that is not
        /// complete it counts as an enemy.
        /// </summary>
        public static bool IsEnemy(ActorInstance actorInstance)
        {
            if (IsHero(actorInstance))
            {
                return false;
            }

            if (IsAlly(actorInstance))
            {
                return false;
            }

            if (IsProp(actorInstance))
            {
                return false;
            }

            if (IsCorpse(actorInstance))
            {
                return false;
            }

            return true;
        }

        public static bool IsEnemy(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get enemy actor {actorGuid}.");
                return false;
            }

            return IsEnemy(actorInstance);
        }

        /// <summary>
        /// Either of two tags marks an actor as a prop.
        /// </summary>
        public static bool IsProp(ActorInstance actorInstance)
        {
            IReadOnlyList<string> actorTags = actorInstance.GetActiveTags();
            if (actorTags == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get tags for \"{actorInstance.ActorName}\".");
                return false;
            }

            return actorTags.Contains("prop") || actorTags.Contains("inanimate");
        }

        public static bool IsProp(uint actorGuid)
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
            if (actorInstance == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Couldn't get prop actor {actorGuid}.");
                return false;
            }

            return IsProp(actorInstance);
        }

        /// <summary>
        /// Looks up actor data by id rather than a live instance; an id with no library entry gives
        /// false.
        /// </summary>
        public static bool IsCultist(string actorDataId)
        {
            ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorDataId);
            return actorDataClass != null && actorDataClass.ContainsTag("cultist");
        }

        /// <summary>
        /// Walks a chain of battle configurations, scanning each one's enemy actor ids and
        /// returning at the first cultist found. A null starting definition gives false at once.
        /// </summary>
        public static bool AnyCultistsInBattleSequence(BattleConfigurationDefinition battleConfigDef)
        {
            BattleConfigurationDefinition currentBatlConfigDef = battleConfigDef;
            while (currentBatlConfigDef != null)
            {
                foreach (string actorId in currentBatlConfigDef.m_EnemyActors)
                {
                    if (IsCultist(actorId))
                    {
                        return true;
                    }
                }

                // The walk ends when the current definition has no next battle; otherwise the next
                // link is whatever RollNextBattleConfiguration on the current definition returns.
                currentBatlConfigDef = currentBatlConfigDef.HasNextBattle ? currentBatlConfigDef.RollNextBattleConfiguration() : null;
            }

            return false;
        }

        /// <summary>
        /// Only tests that the target modifier id is non-null and non-empty; for example, "" and
        /// null both give false.
        /// </summary>
        public static bool IsArenaModifierStarting(string modifierToId)
        {
            return !string.IsNullOrEmpty(modifierToId);
        }

        /// <summary>
        /// Plain string equality with the music manager's final boss id; under C# string ==, a null
        /// argument matches when that id is also null.
        /// </summary>
        public static bool IsFinalBossCombat(string battleConfigId)
        {
            return battleConfigId == SingletonMonoBehaviour<MusicMgrBhv>.Instance.GetFinalBossBattleConfigId();
        }
    }
}
