/*
 * Tracks which torch levels are active for the run's torch value and turns game events into torch
 * changes. UpdateTorch picks, from the run's active torch level group, every level whose range
 * holds the rounded value. It hands each level to the TorchActorData of its tags, merges the
 * levels' run stats into one container, and raises EventTorchLevelChanged with the ids gained and
 * lost. Listeners re-run it when the torch value, a battle override, the boss or a stage coach
 * item changes. Crits, deaths door, deaths and relationships add trigger-based torch changes, and
 * driving drains the torch. Call InitPreLoad, then InitPostLoad, and Destroy last.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Boss;
using Assets.Code.Boss.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Map.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using Assets.Code.Events;
using Assets.Code.Source;
using Assets.Code.Torch.Events;
using Assets.Code.Math;
using System.Collections.Generic;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Torch
{
    public class TorchManager
    {
        /// <summary>
        /// Keyed by actor tag and filled once in InitPreLoad from the torch level library's tags;
        /// later updates only clear entries, never add or remove keys.
        /// </summary>
        private Dictionary<string, TorchActorData>   m_TorchActorData;
        /// <summary>
        /// Parent for the RunDataStats of every current level; emptied and rebuilt on each
        /// UpdateTorch.
        /// </summary>
        private DataContainer                        m_TorchRunData;
        private List<TorchLevelDefinition>           m_CurrentTorchLevels;
        /// <summary>
        /// Torch override from the current battle configuration; passed to GetActiveTorchLevelGroup
        /// until EventBattleResult clears it.
        /// </summary>
        private string                               m_CurrentOverride;
        /// <summary>
        /// True when the active group lists at least one level, even if none matches the current
        /// value; it gates every trigger handler except driving drain.
        /// </summary>
        private bool                                 m_HasPossibleTorchLevel;

        public TorchManager()
        {
            m_TorchActorData     = new Dictionary<string, TorchActorData>();
            m_TorchRunData       = new DataContainer( SourceType.TORCH );
            m_CurrentTorchLevels = new List<TorchLevelDefinition>();
        }

        /// <summary>
        /// Must run before InitPostLoad, since UpdateTorch can only attach levels to tags that
        /// already have an entry.
        /// </summary>
        public void InitPreLoad()
        {
            // Need to build all torch actor data from every torch level group I could be in so actors are predefined correctly (i.e. don't want to lose effect on a return map because of torch build).
            foreach( string actorTag in LibraryTorchLevelDefinition.LibraryTorchLevelDefinitionsInstance.AllTags )
            {
                // Create and store off torch data. 
                m_TorchActorData[ actorTag ] = new TorchActorData( );
            }

            AddEventListeners();
        }

        public void InitPostLoad()
        {
            // The same value is passed as previous and current. The level list starts empty, so
            // every matching level is reported as added.
            float value = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue( RunValueType.TORCH );
            UpdateTorch( value, value );
        }

        /// <summary>
        /// Dictionary keys and m_CurrentOverride survive this; only level data and listeners are
        /// dropped.
        /// </summary>
        public void Destroy()
        {
            // Clean up all our existing data.
            ClearTorch();

            RemoveEventListeners();
        }

        private void UpdateTorch( float previousTorchValue, float currentTorchValue )
        {
            // The copy is taken before ClearTorch empties m_CurrentTorchLevels, so the diff below
            // can compare the old set with the new one.
            IReadOnlyList<TorchLevelDefinition> prevTorchLevels = new List<TorchLevelDefinition>( m_CurrentTorchLevels );

            // Clean up previous torch level.
            ClearTorch();

            // Rounding happens before matching, so both the range test and the raised event use
            // the rounded values.
            previousTorchValue = MathUtils.Round( previousTorchValue );
            currentTorchValue  = MathUtils.Round( currentTorchValue );

            m_HasPossibleTorchLevel = false;

            // Gather all of our torch levels
            TorchLevelGroupDefinition activeTorchLevelGroup = SingletonMonoBehaviour<RunBhv>.Instance.GetActiveTorchLevelGroup( m_CurrentOverride );
            if ( activeTorchLevelGroup != null )
            {
                foreach( TorchLevelDefinition currentTorchLevelDefinition in activeTorchLevelGroup.TorchLevels )
                {
                    m_HasPossibleTorchLevel = true;

                    // Tested with MathUtils.IsInEpsilonRange against the level's m_TorchMin and
                    // m_TorchMax; more than one level can match, and all matches are kept in group
                    // order.
                    if( MathUtils.IsInEpsilonRange( currentTorchValue, currentTorchLevelDefinition.m_TorchMin, currentTorchLevelDefinition.m_TorchMax ) )
                    {
                        // Store off for quick access when we need to.
                        m_CurrentTorchLevels.Add( currentTorchLevelDefinition );
                    }
                }
            }

            // Build our main lookup for quick access from any actor, that way we don't need any id requirements.
            foreach ( TorchLevelDefinition torchLevelDefinition in m_CurrentTorchLevels )
            {
                foreach ( string tag in torchLevelDefinition.m_Tags )
                {
                    // A tag with no entry from InitPreLoad gives null and is only logged; the
                    // level's run stats are still applied below.
                    TorchActorData torchActorData = m_TorchActorData.TryGetValue( tag );

                    if ( torchActorData != null )
                    {
                        torchActorData.AddDefinition( torchLevelDefinition );
                    }
                    else
                    {
                        Debug.LogErrorFormat( "Torch: Torch Level Definition: [{0}] has tag [{1}] that is not used ", torchLevelDefinition.m_Id, tag );
                    }
                }

                // Add run data stats.
                if ( torchLevelDefinition.RunDataStats != null )
                {
                    m_TorchRunData.AddChild( torchLevelDefinition.RunDataStats );
                }
            }

            // Mark the changes ( added or removed )
            List<string> addedIds = new List<string>();
            List<string> removedIds = new List<string>();
            if ( prevTorchLevels != null && m_CurrentTorchLevels != null )
            {
                foreach ( TorchLevelDefinition torchLevelDefinition in m_CurrentTorchLevels )
                {
                    // A level present both before and after is reported in neither list, so
                    // re-running with an unchanged set of levels raises no event.
                    if ( !prevTorchLevels.Contains( torchLevelDefinition ) )
                    {
                        addedIds.Add( torchLevelDefinition.m_Id );
                    }
                }

                foreach ( TorchLevelDefinition torchLevelDefinition in prevTorchLevels )
                {
                    if ( !m_CurrentTorchLevels.Contains( torchLevelDefinition ) )
                    {
                        removedIds.Add( torchLevelDefinition.m_Id );
                    }
                }
            }

            if ( addedIds.Count > 0 || removedIds.Count > 0 )
            {
                EventTorchLevelChanged.Trigger( previousTorchValue, currentTorchValue, addedIds, removedIds );
            }
        }

        /// <summary>
        /// Keeps the dictionary keys and m_HasPossibleTorchLevel; UpdateTorch recomputes the flag
        /// right after calling this.
        /// </summary>
        private void ClearTorch()
        {
            foreach ( KeyValuePair<string, TorchActorData> data in m_TorchActorData )
            {
                data.Value.Clear();
            }

            m_CurrentTorchLevels.Clear();

            m_TorchRunData.Clear();
        }

        /// <summary>
        /// Uses the same lookup as UpdateTorch, which treats a tag without an entry as null.
        /// </summary>
        public TorchActorData GetTorchActorData( string actorTag )
        {
            return m_TorchActorData.TryGetValue( actorTag );
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventRunValueChanged>(  HandleEventRunValueChange );
            EventManager.AddListener<EventBattleBegin>(      HandleEventBattleBegin );
            EventManager.AddListener<EventBattleResult>(     HandleEventBattleResult );
            EventManager.AddListener<EventSkillFinalizeResults>( HandleEventSkillFinalizeResults );
            EventManager.AddListener<EventActorStatusChanged>(   HandleEventActorStatusChanged );
            EventManager.AddListener<EventActorDeath>(   HandleEventActorDeath );
            EventManager.AddListener<EventAffinityRelationshipApplied>( HandleEventAffinityRelationshipApplied );
            EventManager.AddListener<EventDrivingUpdate>( HandleEventDrivingUpdate );
            // These two registrations also pass a priority value (-1000 here, -100 for items),
            // which sets their order relative to other listeners of the same events.
            EventManager.AddListener<EventSelectBoss>( HandleEventSelectBoss, false, -1000 );
            //after item changes
            EventManager.AddListener<EventInventoryItemQtyChange>( HandleEventItemQtyChange, false, -100 );
        }

        private void RemoveEventListeners()
        {
            // Must mirror AddEventListeners, otherwise handlers keep reaching this manager after
            // Destroy.
            EventManager.RemoveListener<EventRunValueChanged>( HandleEventRunValueChange );
            EventManager.RemoveListener<EventBattleBegin>(     HandleEventBattleBegin );
            EventManager.RemoveListener<EventBattleResult>(    HandleEventBattleResult );
            EventManager.RemoveListener<EventSkillFinalizeResults>( HandleEventSkillFinalizeResults );
            EventManager.RemoveListener<EventActorStatusChanged>(   HandleEventActorStatusChanged );
            EventManager.RemoveListener<EventActorDeath>(   HandleEventActorDeath );
            EventManager.RemoveListener<EventAffinityRelationshipApplied>( HandleEventAffinityRelationshipApplied );
            EventManager.RemoveListener<EventDrivingUpdate>( HandleEventDrivingUpdate );
            EventManager.RemoveListener<EventSelectBoss>( HandleEventSelectBoss );
            EventManager.RemoveListener<EventInventoryItemQtyChange>( HandleEventItemQtyChange );
        }

        private void HandleEventRunValueChange( EventRunValueChanged campaignValueChangeEvent )
        {
            // Other run value types are ignored. The event's own previous and current values pass
            // through, so the level-change event reports the real change.
            if ( campaignValueChangeEvent.m_RunValueType == RunValueType.TORCH )
            {
                UpdateTorch( campaignValueChangeEvent.m_PreviousValue, campaignValueChangeEvent.m_CurrentValue );
            }
        }

        private void HandleEventBattleBegin( EventBattleBegin battleBeginEvent )
        {
            // A missing or empty override leaves any earlier override in place; the torch is
            // re-evaluated either way.
            if ( battleBeginEvent.m_BattleConfiguration != null && !battleBeginEvent.m_BattleConfiguration.m_TorchOverride.IsNullOrEmpty() )
            {
                m_CurrentOverride = battleBeginEvent.m_BattleConfiguration.m_TorchOverride;
            }

            float value = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue( RunValueType.TORCH );
            UpdateTorch( value, value );
        }

        private void HandleEventBattleResult( EventBattleResult battleResultEvent )
        {
            // Only re-evaluates when an override was active.
            if ( !m_CurrentOverride.IsNullOrEmpty() )
            {
                m_CurrentOverride = null;

                float value = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue( RunValueType.TORCH );
                UpdateTorch( value, value );
            }
        }

        public void HandleEventSkillFinalizeResults( EventSkillFinalizeResults skillFinalizeResultsEvent )
        {
            if ( m_HasPossibleTorchLevel )
            {
                foreach ( SkillCalculation.ActorResult actorResult in skillFinalizeResultsEvent.m_ActorResults )
                {
                    // One trigger application per critting result, so two crit results apply the
                    // matching trigger total twice.
                    if ( actorResult.IsCrit )
                    {
                        ApplyTorchTriggers( TorchTriggerType.CRIT, actorResult.m_PerformerActorGuid );
                    }
                }
            }
        }

        public void HandleEventActorStatusChanged( EventActorStatusChanged actorStatusChangedEvent )
        {
            if( m_HasPossibleTorchLevel && actorStatusChangedEvent.m_ActorStatusType == ActorStatusType.DEATHS_DOOR )
            {
                ApplyTorchTriggers( TorchTriggerType.DEATHS_DOOR, actorStatusChangedEvent.m_ActorGuid );
            }
        }

        public void HandleEventActorDeath( EventActorDeath actorDeathEvent )
        {
            if( m_HasPossibleTorchLevel )
            {
                ApplyTorchTriggers( TorchTriggerType.DEATH, actorDeathEvent.m_DyingActorGuid );
            }
        }

        public void HandleEventAffinityRelationshipApplied( EventAffinityRelationshipApplied affinityRelationshipAppliedEvent )
        {
            // Events flagged m_IsLoad are skipped, so relationships restored from a save don't
            // change the torch again.
            if( m_HasPossibleTorchLevel && !affinityRelationshipAppliedEvent.m_IsLoad )
            {
                // Apply triggers to both tags.
                AffinityRelationshipDefinition affinityRelationshipDefinition = 
                    SingletonMonoBehaviour<Library.Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement( 
                        affinityRelationshipAppliedEvent.m_AffinityRelationshipId );
                if( affinityRelationshipDefinition != null )
                {
                    // Matches triggers against the relationship's own tags rather than any actor's
                    // tags.
                    ApplyTorchTriggers( TorchTriggerType.RELATIONSHIP, affinityRelationshipDefinition.m_Tags );
                }
            }
        }

        public void HandleEventDrivingUpdate( EventDrivingUpdate drivingUpdateEvent )
        {
            // Drain scales with elapsed between-node deltas: a stat of 0.5 and 4 deltas lower the
            // torch by 2. This runs even when no torch level is possible.
            if( drivingUpdateEvent.BetweenNodesNumberOfDeltas > 0.0f )
            {
                float value = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( RunStatType.TORCH_DRAIN_BETWEEN_NODES );
                value = value * drivingUpdateEvent.BetweenNodesNumberOfDeltas;
                SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue( RunValueType.TORCH, -value, SourceType.DRIVING );
            }
        }
        
        private void HandleEventSelectBoss( EventSelectBoss selectBossEvent )
        {
            // Reapply the torch level that we're on in case the boss changes it
            float value = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue( RunValueType.TORCH );
            UpdateTorch( value, value );
        }

        private void HandleEventItemQtyChange( EventInventoryItemQtyChange inventoryItemQtyChangeEvent )
        {
            // Only items that carry a torch level group and sit in the stage coach inventory cause
            // a refresh.
            if ( inventoryItemQtyChangeEvent.m_itemDef.TorchLevelGroup != null && SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory( inventoryItemQtyChangeEvent.m_inventory ) )
            {
                // Reapply the torch level that we're on in case the
                // item modifies the torch level group
                float value = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue( RunValueType.TORCH );
                UpdateTorch( value, value );
            }
        }

        /// <summary>
        /// An unknown actor guid is ignored.
        /// </summary>
        private void ApplyTorchTriggers( TorchTriggerType torchTriggerType, uint actorGuid )
        {
            ActorInstance actorInstance = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement( actorGuid );
            if( actorInstance != null )
            {
                ApplyTorchTriggers( torchTriggerType, actorInstance.GetActiveTags( ) );
            }
        }

        /// <summary>
        /// Sums m_TorchChange over every trigger of this type that shares at least one tag with the
        /// given tags, then applies the total as one change. For example, matching triggers of +5
        /// and -2 give +3. An epsilon-zero total changes nothing.
        /// </summary>
        private void ApplyTorchTriggers( TorchTriggerType torchTriggerType, IReadOnlyList<string> tags )
        {
            IReadOnlyList<TorchTriggerDefinition> torchTriggerDefinitions =
                LibraryTorchTrigger.LibraryTorchTriggerInstance.GetLibraryElementsByType( torchTriggerType );

            if( torchTriggerDefinitions != null )
            {
                float value = 0.0f;

                foreach( TorchTriggerDefinition torchTriggerDefinition in torchTriggerDefinitions )
                {
                    if( torchTriggerDefinition.m_Tags.ContainsAny( tags ) )
                    {
                        value += torchTriggerDefinition.m_TorchChange;
                    }
                }

                if ( !value.IsEpsilonZero() )
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue( RunValueType.TORCH, value, SourceType.TORCH );
                }
            }
        }

        /// <summary>
        /// Indexes the current levels, which follow the active group's order; an index outside
        /// 0..GetTorchLevelCount()-1 makes the List indexer throw.
        /// </summary>
        public TorchLevelDefinition GetTorchLevelDefinition( int index )
        {
            TorchLevelDefinition torchLevelDefinition = null;
            if ( m_CurrentTorchLevels != null )
            {
                torchLevelDefinition = m_CurrentTorchLevels[ index ];
            }

            return torchLevelDefinition;
        }

        public int GetTorchLevelCount()
        {
            if ( m_CurrentTorchLevels == null )
            {
                return 0;
            }
            else
            {
                return m_CurrentTorchLevels.Count;
            }
        }

        public bool HasPossibleTorchLevel
        {
            get { return m_HasPossibleTorchLevel; }
        }

        /// <summary>
        /// Holds only the run stats of the current levels; its contents are replaced on every
        /// UpdateTorch.
        /// </summary>
        public DataContainer TorchRunData
        {
            get { return m_TorchRunData; }
        }
    }
}
