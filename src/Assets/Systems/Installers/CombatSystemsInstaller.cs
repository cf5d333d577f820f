/*
 * Registers the combat scene's MonoBehaviour systems with the installer base class and decides
 * whether the app is booting straight into a debug combat. That decision reads the starting scene
 * name from the scene manager singleton and a run-mode editor pref. A static flag records that a
 * debug combat has finished loading, so later loads no longer count as debug boot while IsDebug
 * keeps reporting true. RollDebugCombatScenarioData builds the scenario for such a run from editor
 * prefs, or from the battle configuration library when no id is set.
 */
using Newtonsoft.Json;
using UnityEngine;
using LoadingSequencer.Src;
using Assets.Code.Utils;
using Assets.Code.Loading;
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Combat.Presentation;
using Assets.Code.Library;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Math;
using Assets.Code.UI.Managers;

namespace Assets.Systems.Installers
{
    public class CombatSystemsInstaller : MonoBehaviourInstaller
    {
        /// <summary>
        /// OnLoadFinished sets this once and only ResetForExpPlayMode clears it; while it is true,
        /// IsDebugBootUp skips all its checks and returns false.
        /// </summary>
        private static bool s_hasAlreadyDebugBootUp = false;

        // Cleans up debug boot up for playmode where domain reload is not enabled
        [RuntimeInitializeOnLoadMethod(loadType: RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetForExpPlayMode()
        {
            // Without this, a true value left over from the previous play session would make
            // IsDebugBootUp return false from the start.
            s_hasAlreadyDebugBootUp = false;
        }

        public static bool IsDebug => s_hasAlreadyDebugBootUp || IsDebugBootUp;

        /// <summary>
        /// True while the app is booting with debug test settings. It goes back to false
        /// after the first debug combat has loaded, whereas IsDebug stays true to retain debug logging behavior.
        /// </summary>
        private static bool IsDebugBootUp
        {
            get
            {
                if(!s_hasAlreadyDebugBootUp)
                {
                    var boottingSceneName = SingletonMonoBehaviour<TalbeVikSceneManagerBhv>.Instance.StartingSceneName;

                    string debugRunMode = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_GAME_MODE).ToUpper();
                    // Outside edit mode, an empty starting scene name means the check ran too
                    // early; the branch logs the error and falls through to false.
                    if (!EditorApplicationUtils.IN_EDIT_MODE && string.IsNullOrEmpty(boottingSceneName))
                    {
                        Debug.LogError($"CombatSystemsInstaller: Checking Is Debug before starting scene is set");
                    }
                    else if (boottingSceneName == "combat")
                    {
                        return true;
                    }
                    else if (!debugRunMode.IsNullOrEmpty() && debugRunMode == GameModeType.COMBAT.GetName())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override void SetupSystemResolvers()
        {
            SetupMonoBehaviourSystemResolver<BeatMgr>();
            SetupMonoBehaviourSystemResolver<ArenaBhv>();
            SetupMonoBehaviourSystemResolver<CombatPresentationBhv>();
            SetupMonoBehaviourSystemResolver<CombatBhv>();
            SetupMonoBehaviourSystemResolver<CombatUiBhv>();
        }

        protected override void OnLoadFinished(bool success)
        {
            base.OnLoadFinished(success);

            // IsDebugBootUp is read before the flag is set, so only the first successful load
            // under debug boot sets it; a failed load leaves the next attempt still counting as
            // debug boot.
            if(IsDebugBootUp && success)
            {
                s_hasAlreadyDebugBootUp = true;
            }
        }

        public static CombatScenarioData RollDebugCombatScenarioData()
        {
            // Weight for the random roll. A configuration keeps its m_Chance only when it has no
            // player actors, no next battle, no actorless effects and no modifier, background or
            // summon overrides. The seven bits are ANDed, so any one failing condition gives 0;
            // for example, m_Chance 5 with one player actor returns 0, and with none of those set
            // it returns 5.
            float GetBattleConfigurationChance(BattleConfigurationDefinition battleConfigurationDefinition)
            {
                float returnVal = 0;
                bool isTestable = (BoolUtil.BoolToBit(battleConfigurationDefinition.m_PlayerActors.Count == 0)
                    & BoolUtil.BoolToBit(!battleConfigurationDefinition.HasNextBattle)
                    & BoolUtil.BoolToBit(battleConfigurationDefinition.ActorlessEffects.Count == 0)
                    & BoolUtil.BoolToBit(battleConfigurationDefinition.ActorlessRoundStartEffects.Count == 0)
                    & BoolUtil.BoolToBit(battleConfigurationDefinition.BattleModifierOverride == null)
                    & BoolUtil.BoolToBit(battleConfigurationDefinition.m_BackgroundSceneOverride == null)
                    & BoolUtil.BoolToBit(battleConfigurationDefinition.EnemySummonControllerConfiguration == null)) != 0;

                if(isTestable)
                {
                    returnVal = battleConfigurationDefinition.m_Chance;
                }

                return returnVal;
            }

            CombatScenarioData combatScenarioData = null;
            // Stays null in every branch, so debug scenarios are built without a reserved next
            // battle.
            string reservedNextBattle = null;
            string combatSrcStr = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_COMBAT_SOURCE);
            CombatSource combatSource = string.IsNullOrEmpty(combatSrcStr) ? null : CustomEnum<CombatSource>.Cast(combatSrcStr);
            // Covers both an empty pref and a cast that yields null.
            combatSource ??= CombatSource.DEBUG;
            string battleConfigurationStr = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_BATTLE_CONFIGURATION);
            // An explicit configuration id from prefs wins over the coverage flag, which in turn
            // wins over the random roll.
            if (!string.IsNullOrEmpty(battleConfigurationStr))
            {
                combatScenarioData = new CombatScenarioData(battleConfigurationStr, reservedNextBattle, combatSource);
            }
            else if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS))
            {
                // Coverage mode always starts from the library element at index 0.
                combatScenarioData = new CombatScenarioData(SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetLibraryElementAtIndex(0).m_Id, reservedNextBattle, combatSource);
            }
            else
            {
                var rolled = SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance
                    .GetLibraryElementRandom(GetBattleConfigurationChance, RandomIdentifier.COMBAT);
                Debug.Log($"Combat: Choosing random debug battle configuraiton: {rolled.m_Id}");
                combatScenarioData = new CombatScenarioData(rolled.m_Id, reservedNextBattle, combatSource);
            }
            return combatScenarioData;
        }
    }
}
