/*
 * Debug hotkeys that change a running game: gold, torch, doom, upgrade points, party health and
 * stress, stage coach armor and wheels, plus banter triggers, game speed, save deletion,
 * screenshots and localization toggles. SubscribeCheatButtons is gated by the ENABLE_CHEATS text
 * pref. It generates one input action per CheatHotKeyType and wires both that type's m_Callback
 * and DisableAnalyticsInRelease to it. UnsubscribeCheatButtons removes those same two listeners.
 * Every handler takes the action name and InputActionDelegateValues and acts only when m_performed
 * is set. Party-wide helpers fetch PARTY guids from the campaign roster and resolve each one
 * through the actor library before applying a change.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Math;
using Assets.Code.Rendering;
using Assets.Code.Run;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

using RedExternal;

using UnityEngine;

namespace Assets.Code.Game
{
	public static class Cheats
	{
		/// <summary>
		/// Amounts come in small, medium and large tiers. The hotkey handlers here use the MEDIUM
		/// tier for gold, torch, upgrade points, damage and stress, and the SMALL tier for doom.
		/// </summary>
		public static readonly int GOLD_AMOUNT_SMALL = 1;
		public static readonly int GOLD_AMOUNT_MEDIUM = 10;
		public static readonly int GOLD_AMOUNT_LARGE = 100;
		public static readonly int FOOD_AMOUNT_SMALL = 1;
		public static readonly int FOOD_AMOUNT_MEDIUM = 10;
		public static readonly int FOOD_AMOUNT_LARGE = 100;
		public static readonly int TORCH_AMOUNT_SMALL = 1;
		public static readonly int TORCH_AMOUNT_MEDIUM = 10;
		public static readonly int TORCH_AMOUNT_LARGE = 100;
		public static readonly int DOOM_AMOUNT_SMALL = 1;
		public static readonly int DOOM_AMOUNT_MEDIUM = 2;
		public static readonly int DOOM_AMOUNT_LARGE = 5;
		public static readonly int UPGRADE_POINTS_AMOUNT_SMALL = 1;
		public static readonly int UPGRADE_POINTS_AMOUNT_MEDIUM = 4;
		public static readonly int UPGRADE_POINTS_AMOUNT_LARGE = 8;
		public static readonly int DAMAGE_AMOUNT_SMALL = 1;
		public static readonly int DAMAGE_AMOUNT_MEDIUM = 10;
		public static readonly int DAMAGE_AMOUNT_LARGE = 50;
		public static readonly int STRESS_AMOUNT_SMALL = 1;
		public static readonly int STRESS_AMOUNT_MEDIUM = 5;
		public static readonly int STRESS_AMOUNT_LARGE = 10;

		public static void SubscribeCheatButtons()
		{
			/*
			 * Only subscribe cheats if debug flag is active.
			 */
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ENABLE_CHEATS) == false)
			{
				return;
			}
			
			// Gathers the names returned by GetInputActionMapNames(true) and adds the
			// default-enabled names. Removing duplicates means each map is toggled only once in
			// each loop. Every map in this list, including the default ones, ends up enabled after
			// the final loop.
			List<string> activeInputActionMaps = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetInputActionMapNames(true);
			activeInputActionMaps.AddRange(InputSystemBhv.s_defaultEnabledMapNames);
			activeInputActionMaps.RemoveAllDuplicates();
			/*
			 * Disable all maps while the cheat actions are generated
			 */
			foreach (string inputActionMapName in activeInputActionMaps)
			{
				SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled(inputActionMapName, false);
			}

			foreach (CheatHotKeyType cheatHotKeyType in CustomEnum<CheatHotKeyType>.GetInstances())
			{
				string cheatName = cheatHotKeyType.GetName();
				// The action is generated under the cheat's own name, and that same name is the
				// key both AddListener calls register against.
				SingletonMonoBehaviour<InputSystemBhv>.Instance.GenerateInputAction(cheatName, cheatHotKeyType.m_PrimaryBinding, cheatHotKeyType.m_ModifierBinding, cheatHotKeyType.m_InputActionMapName, cheatHotKeyType.m_Device);
				InputSystemBhv.AddListener(cheatName, cheatHotKeyType.m_Callback);
				// Every cheat action also gets this listener, so pressing any cheat in a non-debug
				// build turns analytics off.
				InputSystemBhv.AddListener(cheatName, DisableAnalyticsInRelease);
			}

			foreach (string inputActionMapName in activeInputActionMaps)
			{
				SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled(inputActionMapName, true);
			}

		}

		/// <summary>
		/// Removes the two listeners per cheat that SubscribeCheatButtons added. It does not check
		/// ENABLE_CHEATS and does not remove the generated input actions.
		/// </summary>
		public static void UnsubscribeCheatButtons()
		{
			foreach (CheatHotKeyType cheatHotKeyType in CustomEnum<CheatHotKeyType>.GetInstances())
			{
				string cheatName = cheatHotKeyType.GetName();
				InputSystemBhv.RemoveListener(cheatName, cheatHotKeyType.m_Callback);
				InputSystemBhv.RemoveListener(cheatName, DisableAnalyticsInRelease);
			}
		}

		/// <summary>
		/// Acts only on the performed phase and only when Debug.isDebugBuild is false. The
		/// null-conditional call skips the step when no AnalyticsBhv instance is returned.
		/// </summary>
		public static void DisableAnalyticsInRelease(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				if (Debug.isDebugBuild == false)
				{
					SingletonMonoBehaviour<Analytics.AnalyticsBhv>.Instance?.DisableAnalyticsInRelease();
				}
			}
		}

		/// <summary>
		/// Gameplay cheats share one gate: the performed phase, play mode, and
		/// DRIVING_DISABLE_HOTKEYS being off. With that pref set they return without changing
		/// anything. Here gold rises by GOLD_AMOUNT_MEDIUM, which is 10, through ChangeGold.
		/// </summary>
		public static void OnAddGold(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ChangeGold(GOLD_AMOUNT_MEDIUM);
			}
		}
		public static void OnAddTorch(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				// Adds TORCH_AMOUNT_MEDIUM (10) to the run's torch value, tagged with the DEBUG
				// source.
				SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.TORCH, TORCH_AMOUNT_MEDIUM, Source.SourceType.DEBUG);
			}
		}
		
		public static void OnReduceTorch(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				// Negates the same constant, so one press moves torch by -10. Any lower bound is
				// left to RunValues.ChangeValue.
				SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.TORCH, -TORCH_AMOUNT_MEDIUM, Source.SourceType.DEBUG);
			}
		}

		public static void OnAddDoom(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				// Doom uses the SMALL tier, so each press moves it by 1; OnReduceDoom passes -1.
				SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.DOOM, DOOM_AMOUNT_SMALL, Source.SourceType.DEBUG);
			}
		}
		
		public static void OnReduceDoom(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.DOOM, -DOOM_AMOUNT_SMALL, Source.SourceType.DEBUG);
			}
		}
		
		public static void OnAddUpgradePts(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				// Adds UPGRADE_POINTS_AMOUNT_MEDIUM, 4 points, per press.
				SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.HERO_UPGRADE_POINTS, UPGRADE_POINTS_AMOUNT_MEDIUM, Source.SourceType.DEBUG);
			}
		}
		public static void OnHeal(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				// Heals every party member by DAMAGE_AMOUNT_MEDIUM, 10. OnDealDmg applies the same
				// 10 as damage.
				HealAll(DAMAGE_AMOUNT_MEDIUM);
			}
		}
		public static void OnDealDmg(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ApplyDmgAll(DAMAGE_AMOUNT_MEDIUM);
			}
		}

		public static void OnHealStress(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				// Both stress cheats use STRESS_AMOUNT_MEDIUM, 5, either healing it or applying it
				// across the party.
				HealStressAll(STRESS_AMOUNT_MEDIUM);
			}
		}
		public static void OnDealStress(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ApplyStressAll(STRESS_AMOUNT_MEDIUM);
			}
		}
		
		public static void OnTriggerBanter(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				
				// Rolls BANTER tick triggers into this list, then ProcessTickTriggers picks one.
				// When it returns null, nothing is selected and the banter count stays unchanged.
				List<Affinity.AffinityTickTriggerInstance> triggeredAffinities = new List<Affinity.AffinityTickTriggerInstance>();
				SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(Affinity.AffinityTickTriggerType.BANTER, triggeredAffinities);
				Affinity.AffinityTickTriggerInstance selectedAffinity = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.ProcessTickTriggers(triggeredAffinities);

				if (selectedAffinity != null)
				{
					SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.SelectTickTrigger(selectedAffinity);
					// Passes true here, while the act-out cheat passes false to the same counter.
					SingletonMonoBehaviour<RunBhv>.Instance.RunManager.IncrementBanterCount(true);
				}
			}
		}
		
		public static void OnTriggerActOut(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}

				// Takes the next act-out from the BANTER queue without rolling any affinity
				// triggers.
				SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOut.ActOutQueueType.BANTER);
				SingletonMonoBehaviour<RunBhv>.Instance.RunManager.IncrementBanterCount(false);
			}
		}

		/// <summary>
		/// The speed cheats skip the play-mode and driving-pref checks and only raise the speed
		/// events.
		/// </summary>
		public static void OnIncreaseGameSpeed(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				Events.EventIncreaseGameSpeed.Trigger();
			}
		}
		public static void OnDecreaseGameSpeed(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				Events.EventDecreaseGameSpeed.Trigger();
			}
		}
		
		public static void OpenActorEditor(string action, InputActionDelegateValues values)
		{
		}
		public static void AdvanceActorEditor(string action, InputActionDelegateValues values)
		{
		}
		
		public static void ShowGameActorEditor(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				SingletonMonoBehaviour<UI.Managers.CommonUiBhv>.Instance.ShowDebugCombatActorEditor();
			}
		}

		/// <summary>
		/// Save deletion runs on any performed press, with no play-mode or driving-pref check.
		/// </summary>
		public static void DeleteAllSaves(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				SaveUtils.DeleteAllSaves();
			}
		}

		public static void DeleteAllSavesAndProfiles(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				SaveUtils.DeleteAllSavesAndProfiles();
			}
		}

		public static void HandleInputToggleDebugAudioPlayer(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				SingletonMonoBehaviour<UI.Managers.CommonUiBhv>.Instance.ToggleDebugAudioPlayer();
			}
		}

		public static void TakeScreenshot(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				// The action name minus "Screenshotx" is parsed as a scale. For example,
				// "Screenshotx2" becomes "2" and captures with resScale 2. A name without a
				// trailing number fails the parse and uses the default Capture().
				if (int.TryParse(action.Replace("Screenshotx", ""), out int resScale))
				{
					ScreenShotBhv.Capture(resScale, -1.0f);
				}
				else
				{
					ScreenShotBhv.Capture();
				}
			}
		}

		public static void HandleInputToggleAddIdToLocalization(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				// Flips the pref by writing the negation of its current value. The log then reads
				// the pref back, so the message shows what was stored.
				TextBasedEditorPrefs.SetBool(TextBasedEditorPrefsBaseType.LOC_ADD_ID_TO_LOCALIZATION, !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOC_ADD_ID_TO_LOCALIZATION));
				
				RedDebug.Log(TextBasedEditorPrefsBaseType.LOCALE_TAG, string.Format("Toggled {0} to {1}.",
				                                                                    TextBasedEditorPrefsBaseType.LOC_ADD_ID_TO_LOCALIZATION,
				                                                                    TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.LOC_ADD_ID_TO_LOCALIZATION)));
			}
		}
		
		public static void HandleInputNextLanguage(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				// Copies the valid languages into a new list, so the RemoveAll below filters only
				// this copy.
				List<Locale.LanguageDefinition> languageDefs = new List<Locale.LanguageDefinition>(Singleton<Locale.Localization>.Instance.GetValidLanguages());

				if (languageDefs.IsNullOrEmpty())
				{
					Debug.LogError(action + " cheat: no language definitions available.");
					return;
				}
				else
				{
					// Keeps only the definitions whose IsActual is true.
					languageDefs.RemoveAll(def => def.IsActual == false);
				}

				Locale.LanguageDefinition languageDef = Singleton<Locale.Localization>.Instance.GetLanguage();
				// Matches the current language by DisplayNameLocKey. With no match, FindIndex
				// gives -1 and the next line picks index 0. With three languages and current index
				// 2, nextIndex wraps to 0; from index 0 it becomes 1.
				int currentIndex = languageDefs.FindIndex(def => def.DisplayNameLocKey == languageDef.DisplayNameLocKey);
				int nextIndex = currentIndex < languageDefs.Count - 1 ? currentIndex + 1 : 0;
				// The choice is applied by raising EventLanguageChanged rather than by setting the
				// language here.
				Locale.Events.EventLanguageChanged.Trigger(languageDefs[nextIndex]);
			}
		}

		public static void HandleInputToggleCombatDebug(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				// Acts only in COMBAT mode; in any other mode the press does nothing.
				if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
				{
					Debug.Log("Combiat debug menu");
					SingletonMonoBehaviour<UI.Managers.CombatUiBhv>.Instance.ToggleCombatDebugMenu();
				}
			}
		}

		public static void ShowNonDefaultEditorPrefs(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				// The null-conditional call skips the toggle when no DebugEditorPrefsButtonBhv
				// instance is returned.
				SingletonMonoBehaviour<UI.DebugEditorPrefsButtonBhv>.Instance?.ToggleChangedEditorPrefVisibility();
			}
		}

		
		
		
		/// <summary>
		/// A delta of zero or more adds gold, so zero takes the add path. A negative delta removes
		/// its magnitude; for example, -5 calls RemoveItem(gold, 5).
		/// </summary>
		private static void ChangeGold(int delta)
		{
			ItemDefinition gold = Rules.RulesManager.GetRules<InventoryRules>().GOLD;
			if (delta >= 0)
			{
				bool isBanter = false;
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(gold, delta, isBanter);
			}
			else
			{
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.RemoveItem(gold, (-delta));
			}
		}
		
		/// <summary>
		/// Resolves the guid through the actor library. A missing actor logs an error and is
		/// skipped, so the party loops carry on with the remaining members. The actor itself is
		/// passed alongside DeathType.DEBUG and the DEBUG source type.
		/// </summary>
		private static void ApplyDmg(uint actorGuid, float amount)
		{
			ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (actorInstance != null)
			{
				actorInstance.ApplyHealthDamage(amount, false, false, actorInstance, DeathType.DEBUG, Source.SourceType.DEBUG);
			}
			else
			{
				Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
			}
		}
		/// <summary>
		/// Applies the same amount to each guid the roster lists as PARTY. An empty party changes
		/// nothing.
		/// </summary>
		private static void ApplyDmgAll(float amount)
		{
			IReadOnlyList<uint> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			foreach (uint actorGuid in partyActors)
			{
				ApplyDmg(actorGuid, amount);
			}
		}
		/// <summary>
		/// Uses the same lookup and missing-actor logging as ApplyDmg, but heals through
		/// ApplyHealthHeal.
		/// </summary>
		private static void Heal(uint actorGuid, float amount)
		{
			ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (actorInstance != null)
			{
				actorInstance.ApplyHealthHeal(amount, false, Source.SourceType.DEBUG);
			}
			else
			{
				Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
			}
		}
		private static void HealAll(float amount)
		{
			IReadOnlyList<uint> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			foreach (uint actorGuid in partyActors)
			{
				Heal(actorGuid, amount);
			}
		}
		
		/// <summary>
		/// Uses the same lookup pattern, adding stress through ApplyStressDamage; HealStress below
		/// removes it through ApplyStressHeal.
		/// </summary>
		private static void ApplyStress(uint actorGuid, float amount)
		{
			ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (actorInstance != null)
			{
				actorInstance.ApplyStressDamage(amount, Source.SourceType.DEBUG);
			}
			else
			{
				Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
			}
		}
		private static void ApplyStressAll(float amount)
		{
			IReadOnlyList<uint> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			foreach (uint actorGuid in partyActors)
			{
				ApplyStress(actorGuid, amount);
			}
		}
		private static void HealStress(uint actorGuid, float amount)
		{
			ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
			if (actorInstance != null)
			{
				actorInstance.ApplyStressHeal(amount, Source.SourceType.DEBUG);
			}
			else
			{
				Debug.LogError(string.Format("Actor {0} does not exist.", actorGuid));
			}
		}
		private static void HealStressAll(float amount)
		{
			IReadOnlyList<uint> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			foreach (uint actorGuid in partyActors)
			{
				HealStress(actorGuid, amount);
			}
		}
		
		
		public static void OnAddStageCoachArmor(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				// The armor and wheel cheats step their value by exactly 1 per press.
				ChangeStageCoachArmor(1);
			}
		}
		
		public static void OnRemoveStageCoachArmor(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ChangeStageCoachArmor(-1);
			}
		}
		/// <summary>
		/// Reads the stored float, rounds it to an int, adds the delta and writes the result back.
		/// For example, 2.6 rounds to 3, and a delta of 1 stores 4. No clamping happens here.
		/// </summary>
		public static void ChangeStageCoachArmor(int delta)
		{
			int current = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR));
			current += delta;
			SingletonMonoBehaviour<RunBhv>.Instance.RunValues.SetValue(RunValueType.STAGE_COACH_ARMOR, current);
		}
		
		public static void OnAddStageCoachWheel(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ChangeStageCoachWheel(1);
			}
		}
		
		public static void OnRemoveStageCoachWheel(string action, InputActionDelegateValues values)
		{
			if (values.m_performed && Application.isPlaying)
			{
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_DISABLE_HOTKEYS))
				{
					return;
				}
				ChangeStageCoachWheel(-1);
			}
		}
		/// <summary>
		/// Performs the same read, round, add and write as ChangeStageCoachArmor, on
		/// STAGE_COACH_WHEELS.
		/// </summary>
		public static void ChangeStageCoachWheel(int delta)
		{
			int current = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS));
			current += delta;
			SingletonMonoBehaviour<RunBhv>.Instance.RunValues.SetValue(RunValueType.STAGE_COACH_WHEELS, current);
		}
	}
}
