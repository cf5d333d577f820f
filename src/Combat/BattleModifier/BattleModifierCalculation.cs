/*
 * Picks the battle modifier for a battle, or null for none. A test modifier id stored in the
 * text-based editor prefs wins when it names a library entry. Otherwise the battle configuration
 * decides, either through a chance roll followed by a weighted draw over library modifiers with
 * positive chance, or through its fixed override. The chosen modifier's id is logged under the
 * battle tag before it is returned.
 */
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Combat.BattleModifier
{
	public static class BattleModifierCalculation
	{
		public static BattleModifierDefinition RollBattleModifier(BattleConfigurationDefinition battleConfiguration)
		{
			// Stays null through every branch that finds nothing, and that null is the "no
			// modifier" result callers receive.
			BattleModifierDefinition battleModifierDefinition = null;
			string @string = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_BATTLE_MODIFIER);
			if (!StringUtils.IsNullOrEmpty(@string))
			{
				battleModifierDefinition = SingletonMonoBehaviour<Library<string, BattleModifierDefinition>>.Instance.GetLibraryElement(@string);
				// An unknown test id only logs an error, and the null result lets the
				// configuration path below still run.
				if (battleModifierDefinition == null)
				{
					UnityEngine.Debug.LogErrorFormat("BattleModifier: Invalid test battle modifier: {0}", @string);
				}
			}
			// With a null configuration and no valid test id, the method returns null.
			if (battleModifierDefinition == null && battleConfiguration != null)
			{
				if (battleConfiguration.m_IsRollBattleModifier)
				{
					float statValue = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.BATTLE_MODIFIER_CHANCE, (string)null);
					// The run's battle-modifier-chance stat is passed as the chance to the combat
					// random stream. If this check fails, no modifier is drawn, and the override
					// is not consulted either because it sits in the else branch.
					if (RandomContainer.CheckValue(RandomIdentifier.COMBAT, statValue))
					{
						WeightedBag<BattleModifierDefinition> weightedBag = new WeightedBag<BattleModifierDefinition>();
						int numberOfLibraryElements = SingletonMonoBehaviour<Library<string, BattleModifierDefinition>>.Instance.GetNumberOfLibraryElements();
						for (int i = 0; i < numberOfLibraryElements; i++)
						{
							BattleModifierDefinition libraryElementAtIndex = SingletonMonoBehaviour<Library<string, BattleModifierDefinition>>.Instance.GetLibraryElementAtIndex(i);
							// Modifiers with a chance of 0 or below are left out of the bag, so
							// they can only appear through the test id or an override. For
							// example, chances 0, 1 and 3 put only the last two in, weighted 1 and
							// 3.
							if (libraryElementAtIndex != null && libraryElementAtIndex.m_Chance > 0f)
							{
								weightedBag.AddValueWeight(libraryElementAtIndex, libraryElementAtIndex.m_Chance);
							}
						}
						// Guards the draw when no modifier had a positive chance, which leaves the
						// result null.
						if (weightedBag.CanGetRandomValue())
						{
							battleModifierDefinition = weightedBag.GetRandomValue(RandomIdentifier.COMBAT);
						}
					}
				}
				else if (battleConfiguration.BattleModifierOverride != null)
				{
					battleModifierDefinition = battleConfiguration.BattleModifierOverride;
				}
			}
			if (battleModifierDefinition != null)
			{
				RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, "Battle Modifier: " + battleModifierDefinition.m_Id + " selected!");
			}
			return battleModifierDefinition;
		}
	}
}
