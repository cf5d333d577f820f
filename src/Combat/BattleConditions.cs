/*
 * Decides when a battle ends and whether that end counts as complete. PostCreate builds two
 * condition lists from the battle configuration and editor test preferences. It gives each
 * condition the shared teams and turn order, and subscribes to round-limit queries until Destroy
 * unsubscribes. CheckForEnd returns true at once on a forced end or retreat; otherwise it tests
 * the team-level end list and then the configuration's per-actor conditions. GetIsComplete reads
 * forced completion, a flag latched during those end checks, or the separate complete list, so the
 * latched case depends on CheckForEnd having run first.
 */
using Assets.Code.Combat.BattleCondition;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Queries;
using Assets.Code.Condition;
using Assets.Code.Events;
using Assets.Code.Utils;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Assets.Code.Combat
{
	public class BattleConditions : IBattleSystem
	{
		private BattleTeams				m_BattleTeams;
		private BattleTurnOrder			m_BattleTurnOrder;

		/// <summary>
		/// Stays null until PostCreate; while it is null the per-actor end checks are skipped.
		/// </summary>
		private BattleConfigurationDefinition m_BattleConfiguration = null;

		/// <summary>
		/// These flags change only through ForceEnd and Retreat and are never cleared here.
		/// </summary>
		private bool					m_IsForceEnd				= false;
		private bool					m_IsForceComplete			= false;
		private bool					m_IsRetreat					= false;

		private List<IBattleCondition>	m_EndBattleConditions;
		/// <summary>
		/// Latched true when an actor-level end condition fires and the configuration marks such
		/// ends as complete; it is never reset, so GetIsComplete keeps reporting complete
		/// afterwards.
		/// </summary>
		private bool					m_IsCompleteFromEndConditions;
		private List<IBattleCondition>	m_CompleteBattleConditions;

		public BattleConditions( BattleTeams battleTeams, BattleTurnOrder battleTurnOrder )
		{
			m_BattleTeams		= battleTeams;
			m_BattleTurnOrder	= battleTurnOrder;
		}

		public void Create()
		{

		}

		public void PostCreate( BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad )
		{
			// Paired with RemoveEventListeners in Destroy; the handler reads
			// m_EndBattleConditions, which is assigned further down in this method.
			AddEventListeners();

			m_BattleConfiguration = battleConfiguration;

			List<IBattleCondition> endBattleConditions;
			List<IBattleCondition> completeBattleConditions;

			endBattleConditions = new List<IBattleCondition>();
			endBattleConditions.Add( new OnlyTeamBattleCondition() );
			endBattleConditions.Add( new NoTeamBattleCondition() );
			if ( battleConfiguration.m_EndAtMaxStress )
			{
				endBattleConditions.Add( new MaxStressTeamBattleCondition() );
			}

			// Editor test preferences can drop the round limit entirely or replace the configured
			// limit; with neither set, m_RoundLimit is used.
			if ( !TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.BATTLE_TEST_DISABLE_END_AT_ROUND ) )
			{
				int roundLimit = m_BattleConfiguration.m_RoundLimit;
				if ( TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.BATTLE_TEST_END_AT_ROUND ) )
				{
					roundLimit = TextBasedEditorPrefs.GetInt( TextBasedEditorPrefsBaseType.BATTLE_TEST_END_AT_ROUND );
				}
				// A limit of zero or less adds no round condition, e.g. m_RoundLimit 0 gives no
				// round cap unless the test preference supplies a positive value.
				if ( roundLimit > 0 )
				{
					endBattleConditions.Add( new RoundBattleCondition( roundLimit ) );
				}
			}

			completeBattleConditions = new List<IBattleCondition>();
			// Completion is judged by its own list; the OnlyTeam condition here is built with 0,
			// unlike the parameterless one in the end list.
			completeBattleConditions.Add( new OnlyTeamBattleCondition( 0 ) );
			completeBattleConditions.Add( new NoTeamBattleCondition() );

			// Wiring runs after both lists are built, so every condition, including the optional
			// ones, gets the teams and turn order.
			SetBattleConditions( endBattleConditions, out m_EndBattleConditions );
			SetBattleConditions( completeBattleConditions, out m_CompleteBattleConditions );
		}

		public void Destroy( BattleResult battleResult )
		{
			RemoveEventListeners();
		}

		private void AddEventListeners()
		{
			EventManager.AddListener<QueryBattleEndAtRound>( HandleQueryBattleEndAtRound );
		}

		private void RemoveEventListeners()
		{
			EventManager.RemoveListener<QueryBattleEndAtRound>( HandleQueryBattleEndAtRound );
		}

		/// <summary>
		/// Writes the round of each RoundBattleCondition in the end list into the query, so the
		/// last one in list order wins; with no round condition the query is left unchanged.
		/// </summary>
		private void HandleQueryBattleEndAtRound( QueryBattleEndAtRound battleEndAtRound )
		{
			foreach ( IBattleCondition battleCondition in m_EndBattleConditions )
			{
				RoundBattleCondition roundBattleCondition = battleCondition as RoundBattleCondition;
				if ( roundBattleCondition != null )
				{
					battleEndAtRound.m_Round = roundBattleCondition.m_MinRound;
				}
			}
		}

		public string GetJsonId()
		{
			return null;
		}

		public JToken SaveToJson()
		{
			return null;
		}

		public void LoadFromJson( JObject data )
		{
		}

		/// <summary>
		/// Forced end and retreat return true without evaluating any condition, so in those cases
		/// this call does not latch the complete-from-end-conditions flag.
		/// </summary>
		public bool CheckForEnd()
		{
			bool isEnd = false;
			if ( m_IsForceEnd || m_IsRetreat )
			{
				isEnd = true;
			}
			else
			{
				//	Check for Battle End Conditions.
				isEnd = GetIsAnyEndBattleConditionMet();
			}

			return isEnd;
		}

		/// <summary>
		/// Checks in priority order: forced completion, the flag latched by an earlier end check,
		/// then the complete list. Example: an actor end condition fired with
		/// m_EndConditionsIsComplete set, so this returns true even when no complete condition is
		/// met.
		/// </summary>
		public bool GetIsComplete()
		{
			bool isComplete = false;
			if ( m_IsForceComplete )
			{
				isComplete = true;
			}
			else if ( m_IsCompleteFromEndConditions )
			{
				isComplete = true;
			}
			else
			{
				isComplete = GetIsAnyCompleteBattleConditionMet();
			}

			return isComplete;
		}

		/// <summary>
		/// The team-level list is tested first, and actors are scanned only if it finds nothing and
		/// a configuration exists. The completion latch sits inside that branch, so an end from the
		/// team-level list never sets m_IsCompleteFromEndConditions.
		/// </summary>
		public bool GetIsAnyEndBattleConditionMet()
		{
			bool anyConditionWasMet = false;

			anyConditionWasMet |= GetIsAnyBattleConditionsMet( m_EndBattleConditions );
			if ( !anyConditionWasMet && m_BattleConfiguration != null )
			{
				if ( m_BattleConfiguration.EndActorAnyConditions.Count > 0
					|| m_BattleConfiguration.EndActorAllConditions.Count > 0 )
				{
					for ( int teamIndex = 0; teamIndex < m_BattleTeams.GetNumberOfTeams(); teamIndex++ )
					{
						Team team = m_BattleTeams.GetTeam( teamIndex );
						for ( int actorIndex = 0; actorIndex < team.GetNumberOfActors(); actorIndex++ )
						{
							Actor.ActorInstance actor = team.GetActorAtIndex( actorIndex );
							if ( actor != null )
							{
								bool isPotentialEndBattle = true;

								// check team requirement
								if ( m_BattleConfiguration.EndConditionActorClassIds.Count > 0 )
								{
									// With class ids listed, only actors whose ActorDataId is in
									// that list can end the battle; an empty list lets every actor
									// qualify.
									isPotentialEndBattle &= ListUtils.Contains( m_BattleConfiguration.EndConditionActorClassIds, actor.ActorDataId );
								}

								// --------------------------
								// Throw At End
								// --------------------------
								if ( isPotentialEndBattle )
								{
									// Either list can end the battle for this actor: the any-list
									// needs one condition true, the all-list needs every condition
									// true, and the results are ORed.
									ConditionCalculation.Input conditionInput = new ConditionCalculation.Input( actor );

									if ( m_BattleConfiguration.EndActorAnyConditions.Count > 0 )
									{
										anyConditionWasMet |= ConditionCalculation.IsAnyConditionsMet(
											m_BattleConfiguration.EndActorAnyConditions,
											conditionInput );
									}
									if ( m_BattleConfiguration.EndActorAllConditions.Count > 0 )
									{
										anyConditionWasMet |= ConditionCalculation.IsAllConditionsMet(
											m_BattleConfiguration.EndActorAllConditions,
											conditionInput );
									}
								}

								// The break leaves only the actor loop; the team loop continues,
								// but each later team breaks after its first non-null actor
								// because the flag stays true.
								if ( anyConditionWasMet )
								{
									break;
								}
							}
						}
					}
				}

				// is complete if the condition is there and were true
				if ( anyConditionWasMet && m_BattleConfiguration.m_EndConditionsIsComplete )
				{
					m_IsCompleteFromEndConditions = true;
				}
			}

			return anyConditionWasMet;
		}

		public bool GetIsAnyCompleteBattleConditionMet()
		{
			return GetIsAnyBattleConditionsMet( m_CompleteBattleConditions );
		}

		/// <summary>
		/// Calls IsConditionMet on every condition with no early exit, so each one is evaluated on
		/// every check; an empty list yields false.
		/// </summary>
		private bool GetIsAnyBattleConditionsMet( IReadOnlyList<IBattleCondition> battleConditions )
		{
			bool anyConditionWasMet = false;
			foreach ( IBattleCondition battleCondition in battleConditions )
			{
				if ( battleCondition.IsConditionMet() )
				{
					anyConditionWasMet = true;
				}
			}
			return anyConditionWasMet;
		}

		public void Retreat()
		{
			m_IsRetreat = true;
		}

		/// <summary>
		/// Each call overwrites the completion flag, so ForceEnd(true) followed by ForceEnd(false)
		/// ends the battle as incomplete.
		/// </summary>
		public void ForceEnd( bool isForceComplete )
		{
			m_IsForceEnd = true;
			m_IsForceComplete = isForceComplete;
		}

		public bool IsForceEnd
		{
			get
			{
				return m_IsForceEnd;
			}
		}

		public bool IsRetreat
		{
			get
			{
				return m_IsRetreat;
			}
		}

		/// <summary>
		/// The destination receives the same list instance as the source, not a copy, and each
		/// condition gets the shared teams and turn order.
		/// </summary>
		private void SetBattleConditions( List<IBattleCondition> sourceBattleConditions, out List<IBattleCondition> destinationBattleConditions )
		{
			destinationBattleConditions = sourceBattleConditions;
			int numberOfBattleConditions = destinationBattleConditions.Count;
			for ( int i = 0; i < numberOfBattleConditions; i++ )
			{
				IBattleCondition battleCondition = destinationBattleConditions[i];
				battleCondition.SetTeams( m_BattleTeams );
				battleCondition.SetTurnOrder( m_BattleTurnOrder );
			}
		}
	}
}
