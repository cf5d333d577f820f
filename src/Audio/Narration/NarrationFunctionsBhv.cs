/*
 * Supplies tag-filling callbacks for narration, adding tags to a caller-supplied list from a
 * random roll, profile occurrence counts and the last run's result. The private helpers identify
 * the final boss as the first boss definition whose end biome is the fixed MOUNTAIN_BODY biome.
 */
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Audio.Narration
{
	public class NarrationFunctionsBhv : MonoBehaviour
	{
		public void PopulateValleyGraveyardTags(List<string> outTags)
		{
			// The non-short-circuit | evaluates both sides, so a random value is drawn on every
			// call. The method adds "first" when the roll is true or the graveyard narration has
			// never occurred on the profile, and "subsequent" otherwise.
			if (RandomContainer.GetBoolValue(RandomIdentifier.NARRATION) |
				NarrationMgr.Instance.GetTypeOccurrenceCount(NarrationType.ARRIVE_VALLEY_GRAVEYARD, NarrationOccurrenceType.PROFILE) == 0)
			{
				outTags.Add("first");
			}
			else
			{
				outTags.Add("subsequent");
			}
		}

		public void PopulateHomesteadArriveBossSelectTags(List<string> outTags)
		{
			// Adds the final boss's id only when the last run was a victory ending in the final
			// boss's biome; otherwise the list is left unchanged.
			if (IsPreviousRunFinalBossVictory)
			{
				BossDefinition finalBossDef = FinalBossDefinition;
				outTags.Add(finalBossDef.m_Id);
			}
		}

		private static bool IsPreviousRunFinalBossVictory
		{
			get
			{
				ScoreInstance lastRunScore = CampaignBhv.Instance.LastRunScore;
				BiomeType finalBossBiomeType = FinalBossBiomeType;
				GameOverReason gameOverReason = lastRunScore.GetGameOverReason();
				return lastRunScore.EndBiomeType == finalBossBiomeType && gameOverReason == GameOverReason.VICTORY;
			}
		}

		private static BossDefinition FinalBossDefinition
		{
			get
			{
				// Scans the boss library in index order and returns the first match, or null when
				// no definition ends in that biome.
				int numBossLibraryElements = Library<string, BossDefinition>.Instance.GetNumberOfLibraryElements();
				for (int i = 0; i < numBossLibraryElements; i++)
				{
					BossDefinition bossDef = Library<string, BossDefinition>.Instance.GetLibraryElementAtIndex(i);
					if (bossDef.m_EndBiomeType == FinalBossBiomeType)
					{
						return bossDef;
					}
				}

				return null;
			}
		}

		private static readonly BiomeType FinalBossBiomeType = BiomeType.MOUNTAIN_BODY;
	}
}
