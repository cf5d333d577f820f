/*
 * Captures the outcome of one fight within a sequence of battle configurations, all worked out in
 * the constructor. It reads completion, forced end and retreat from BattleConditions, flags boss
 * fights from the enemy actors' library data, works out the next configuration index, gathers loot
 * and picks a loot reason. Loot comes either from unclaimed pre-rolls of the fights covered so far
 * or from the current configuration's loot tables, and death loot ids from BattleTracking are
 * always added. The properties then report whether this fight, or the whole sequence, is complete.
 */
using Assets.Code.Actor;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Game;
using Assets.Code.Loot;
using Assets.Code.Rules;
using Assets.Code.Story;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat
{
	/// <summary>
	/// Maintains the result of a battle.
	/// </summary>
	public class BattleResult
	{
		/// <summary>
		/// True when the conditions report complete or the configuration forces completion; it
		/// drives the next index, the pre-roll range and the loot reason.
		/// </summary>
		private bool m_IsBattleComplete = false;

		public readonly IReadOnlyList<BattleConfigurationDefinition>	m_BattleConfigurations;
		public readonly int												m_CurrentBattleConfigurationIndex = -1;
		/// <summary>
		/// Stays -1 when the fight is incomplete or was the last configuration; HasNextBattle and
		/// IsBattleSequenceComplete rely on that value.
		/// </summary>
		public readonly int												m_NextBattleConfigurationIndex = -1;
		public readonly IReadOnlyList<LootPreRoll>						m_LootPreRolls;
		public readonly bool											m_IsForceEnd = false;
		public readonly bool											m_IsRetreat = false;
		public readonly bool											m_IsBiomeBossBattle = false;
		public readonly bool											m_IsEndBossBattle = false;
		public readonly List<Loot.Reward<LootType>>						m_LootRewards = null;
		public readonly CombatSource									m_CombatSource;
		public readonly IReadOnlyList<uint>								m_StartingPartyActorGuids;
		public readonly StoryChoiceDefinition							m_StoryChoiceDefinition;
		public readonly string											m_StoryActorDataId;
		public readonly LootReason										m_LootReason;
		public readonly string											m_LootReasonId;

		public BattleResult(
			IReadOnlyList<BattleConfigurationDefinition> battleConfigurations,
			int battleConfigurationIndex,
			BattleConfigurationDefinition additionalBattleConfiguration,
			IReadOnlyList<LootPreRoll> lootPreRolls,
			BattleConditions battleConditions,
			BattleTracking battleTracking,
			CombatSource combatSource,
			IReadOnlyList<uint> startingPartyActorGuids,
			StoryChoiceDefinition storyChoiceDefinition,
			string storyActorDataId )
		{
			m_BattleConfigurations = battleConfigurations;
			m_CurrentBattleConfigurationIndex = battleConfigurationIndex;
			// battleConfigurationIndex must be a valid index into battleConfigurations, since it
			// is read directly here.
			BattleConfigurationDefinition currentBattleConfigurationDefinition = battleConfigurations[battleConfigurationIndex];
			m_LootRewards = new List<Loot.Reward<LootType>>();
			m_LootPreRolls = lootPreRolls;

			m_IsBattleComplete = battleConditions.GetIsComplete() || currentBattleConfigurationDefinition.m_EndIsAlwaysComplete;
			m_IsForceEnd = battleConditions.IsForceEnd;
			m_IsRetreat = battleConditions.IsRetreat;
			m_CombatSource = combatSource;
			m_StartingPartyActorGuids = startingPartyActorGuids;
			m_StoryChoiceDefinition = storyChoiceDefinition;
			m_StoryActorDataId = storyActorDataId;

			// set battle boss fields
			m_IsBiomeBossBattle = false;
			m_IsEndBossBattle = false;

			// Any enemy whose library entry is a biome boss or end boss sets the matching flag;
			// ids missing from the library are skipped.
			foreach ( string id in currentBattleConfigurationDefinition.m_EnemyActors )
			{
				ActorDataClass actorData = SingletonMonoBehaviour<Library.Library<string, ActorDataClass>>.Instance.GetLibraryElement( id );
				if ( actorData != null )
				{
					if ( actorData.IsBiomeBoss )
					{
						m_IsBiomeBossBattle = true;
					}
					
					if ( actorData.IsEndBoss )
					{
						m_IsEndBossBattle = true;
					}
				}
			}

			// set battle index
			if ( m_IsBattleComplete )
			{
				// Example: with three configurations, a completed fight at index 1 gives next
				// index 2, while a completed fight at index 2 leaves -1 and ends the sequence.
				int nextBattleIndex = battleConfigurationIndex + 1;
				if ( nextBattleIndex < battleConfigurations.Count )
				{
					m_NextBattleConfigurationIndex = nextBattleIndex;
				}
			}

			List<string> lootTables = new List<string>();

			// loot pre roll
			if ( lootPreRolls != null
					&& lootPreRolls.Count > 0 )
			{
				List<Loot.Reward<LootType>> completeState = new List<Loot.Reward<LootType>>();
				// Pre-rolls are claimed for every configuration up to the current one, leaving out
				// the current one if it was not completed. Example: index 2 incomplete covers 0
				// and 1; index 0 incomplete covers none, leaving only the additional
				// configuration.
				int battleConfigIndexEnd = battleConfigurationIndex;
				if ( !m_IsBattleComplete )
				{
					battleConfigIndexEnd--;
				}
				List<BattleConfigurationDefinition> combinedBattleConfigurations = new List<BattleConfigurationDefinition>();
				for ( int i = 0; i <= battleConfigIndexEnd; ++i )
				{
					combinedBattleConfigurations.Add( battleConfigurations[i] );
				}
				// The additional configuration is included whether or not this fight was
				// completed.
				if ( additionalBattleConfiguration != null )
				{
					combinedBattleConfigurations.Add( additionalBattleConfiguration );
				}
				foreach ( BattleConfigurationDefinition battleConfiguration in combinedBattleConfigurations )
				{
					foreach ( LootPreRoll lootPreRoll in lootPreRolls )
					{
						// SetIsLooted marks a pre-roll as claimed, so a pre-roll already claimed,
						// by an earlier result or earlier in this loop, is not added again.
						if ( lootPreRoll.IsLooted == false
							&& battleConfiguration.m_Id == lootPreRoll.m_Id )
						{
							lootPreRoll.SetIsLooted();

							completeState.AddRange( lootPreRoll.LootRewards );

							Debug.Log( $"Loot: Adding pre roll loot reward from battle configuration: {lootPreRoll.m_Id}" );
						}
					}
				}

				m_LootRewards.AddRange( completeState );
			}
			else
			{
				// add loot tables
				if ( currentBattleConfigurationDefinition != null )
				{
					// Used only when there are no pre-rolls; the tables returned depend on the
					// combat source and on whether this fight was completed.
					lootTables.AddRange( CurrentBattleConfiguration.GetLootTables( m_CombatSource, m_IsBattleComplete ) );
				}
			}

			// add custom loot tables
			lootTables.AddRange( battleTracking.DeathLootIds );

			// get loot
			LibraryLoot.CollectLoot( lootTables,
				RandomIdentifier.LOOT,
				m_LootRewards,
				additionalCheck: null );

			// Reason priority: a story choice with an unlock decides first, then full sequence
			// completion, then this fight alone being complete, otherwise incomplete.
			// m_LootReasonId is set only for a completed story fight.
			if ( m_StoryChoiceDefinition != null
				&& m_StoryChoiceDefinition.GetHasUnlock() )
			{
				if ( m_IsBattleComplete )
				{
					m_LootReason = LootReason.STORY;
					m_LootReasonId = m_StoryChoiceDefinition.m_Id;
				}
				else
				{
					m_LootReason = LootReason.STORY_INCOMPLETE;
				}
			}
			else if ( IsBattleSequenceComplete )
			{
				m_LootReason = LootReason.COMBAT_COMPLETE;
			}
			else if ( m_IsBattleComplete )
			{
				m_LootReason = LootReason.COMBAT_PARTIAL_COMPLETE;
			}
			else
			{
				m_LootReason = LootReason.COMBAT_INCOMPLETE;
			}
		}

		public bool IsFightComplete
		{
			get
			{
				return m_IsBattleComplete;
			}
		}

		public bool IsBattleSequenceComplete
		{
			get
			{
				// True only for a completed fight with no following configuration.
				return m_IsBattleComplete && m_NextBattleConfigurationIndex == -1;
			}
		}

		/// <summary>
		/// Whether a new battle is triggered for triggering skirmish dialog.
		/// </summary>
		public bool HasNextBattle
		{
			get
			{
				return (m_IsBattleComplete && m_NextBattleConfigurationIndex != -1);
			}
		}

		public BattleConfigurationDefinition CurrentBattleConfiguration
		{
			get
			{
				BattleConfigurationDefinition battleConfigurationDefinition = null;
				// Returns null for a missing list or an index past the end.
				if ( m_BattleConfigurations != null
						&& m_CurrentBattleConfigurationIndex < m_BattleConfigurations.Count )
				{
					battleConfigurationDefinition = m_BattleConfigurations[m_CurrentBattleConfigurationIndex];
				}

				return battleConfigurationDefinition;
			}
		}
	}
}
