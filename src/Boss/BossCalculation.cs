/*
 * Picks at most one boss modifier for a hero class, or null. A test modifier id read from
 * text-based editor prefs wins when it resolves and fits the class. Otherwise the current run's
 * boss modifiers are filtered by class and by the run's typical-biome count. Their chances, raised
 * by a run stat, become weights in a bag. One is drawn from the bag using the boss random stream.
 */
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Run;
using Assets.Code.Utils;

namespace Assets.Code.Boss
{
	public static class BossCalculation
	{
		/// <summary>
		/// Returns null when no run boss is set, when no modifier passes the filters, or when the
		/// draw lands on the padded empty weight added below.
		/// </summary>
		public static BossModifierDefinition RollBossModifier(ActorDataClass actorDataClass)
		{
			BossModifierDefinition bossModifierDefinition = null;
			bossModifierDefinition = GetTestBossModifier(actorDataClass);
			if (bossModifierDefinition == null)
			{
				BossDefinition bossDefinition = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss;
				if (bossDefinition != null)
				{
					WeightedBag<BossModifierDefinition> weightedBag = new WeightedBag<BossModifierDefinition>();
					LibraryBossModifier.Instance.GetNumberOfLibraryElements();
					foreach (BossModifierDefinition modifierDef in bossDefinition.BossModifiers)
					{
						bool isValid = true;
						isValid &= modifierDef.GetIsValidForActorClass(actorDataClass);
						// A min or max of zero or less turns that bound off. For example, min 2
						// and max 0 accept any typical-biome count of 2 or more.
						if (modifierDef.m_NumberOfTypicalBiomesMin > 0)
						{
							isValid &= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount >= modifierDef.m_NumberOfTypicalBiomesMin;
						}
						if (modifierDef.m_NumberOfTypicalBiomesMax > 0)
						{
							isValid &= SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount <= modifierDef.m_NumberOfTypicalBiomesMax;
						}

						if (isValid)
						{
							float adjustedChance = modifierDef.m_Chance;
							// Example: a chance of 0.3 plus a stat value of 0.1 gives a weight of
							// 0.4. A modifier whose adjusted weight is not above zero is left out
							// of the bag.
							adjustedChance += SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.BOSS_MODIFIER_CHANCE_MODIFIER);

							if (adjustedChance.IsAboveZero())
							{
								weightedBag.AddValueWeight(modifierDef, adjustedChance);
							}
						}
					}

					if (weightedBag.CanGetRandomValue())
					{
						float totalWeight = weightedBag.GetTotalWeight();
						// Pads the total to 1 so weights act as probabilities. Weights 0.4 and 0.2
						// get a null entry of 0.4, giving a 40% chance of no modifier. A total of
						// 1 or more gets no padding, so some modifier is always drawn.
						if (totalWeight < 1)
						{
							// Add weight for nothing
							float weightToNothing = 1 - totalWeight;
							weightedBag.AddValueWeight(null, weightToNothing);
						}

						bossModifierDefinition = weightedBag.GetRandomValue(RandomIdentifier.BOSS);
					}
				}
			}
			return bossModifierDefinition;
		}

		/// <summary>
		/// Returns null when the pref is empty, when the id is unknown (logged as an error), or
		/// when the modifier does not fit the class.
		/// </summary>
		public static BossModifierDefinition GetTestBossModifier(ActorDataClass actorDataClass)
		{
			BossModifierDefinition bossModifierDefinition = null;
			TextBasedEditorPrefsStringType debugType = TextBasedEditorPrefsBaseType.RUN_TEST_BOSS_MODIFIER;
			string testBossModifierId = TextBasedEditorPrefs.GetString(debugType);
			if (!testBossModifierId.IsNullOrEmpty())
			{
				BossModifierDefinition testBossModifierDefinition = LibraryBossModifier.Instance.GetLibraryElement(testBossModifierId);
				if (testBossModifierDefinition != null)
				{
					if (testBossModifierDefinition.GetIsValidForActorClass(actorDataClass))
					{
						bossModifierDefinition = testBossModifierDefinition;
					}
				}
				else
				{
					UnityEngine.Debug.LogErrorFormat("Run Manager: Invalid run_test_boss_modifier defined: [{0}]", testBossModifierId);
				}
			}
			return bossModifierDefinition;
		}
	}
}
