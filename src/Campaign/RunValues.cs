/*
 * Keeps the per-run float value for each RunValueType, clamped to min and max limits read from run
 * stats, and gated by which types are currently active. SetValue is the single write path: it
 * clamps, may swap a maxed value for its reset value, rebuilds the run value levels and fires
 * EventRunValueChanged. Lifecycle order is InitPreLoad, which registers listeners and seeds
 * defaults, then InitPostLoad, which caches limits and enables levels, then Destroy. Inventory,
 * biome, boss and game-mode events refresh the cached limits, and each refresh pushes every value
 * through SetValue again. Only the value dictionary is saved to JSON; everything else is rebuilt
 * at runtime.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Boss.Events;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using static Assets.Code.Run.LibraryRunValueLevel;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Campaign
{
    public class RunValues : IRunSaveFileTarget
    {
        const string JSON_KEY_VALUES = "values";

        /// <summary>
        /// The only persisted state, keyed by type name in SaveToJson; every other field is marked
        /// DontSerializeToJson and rebuilt.
        /// </summary>
        Dictionary<RunValueType, float> m_Values;
        /// <summary>
        /// SetValue and ChangeValue silently drop writes for any type that is not in this list.
        /// </summary>
        [DontSerializeToJson] List<RunValueType> m_ActiveValueTypes;
        /// <summary>
        /// Holds an entry only for types that have a min stat type. SetValue clamps only when a
        /// type appears in both this cache and the max cache.
        /// </summary>
        [DontSerializeToJson] Dictionary<RunValueType, float> m_CachedRunSatMinValues;
        [DontSerializeToJson] Dictionary<RunValueType, float> m_CachedRunSatMaxValues;
        /// <summary>
        /// False until InitRunValueLevels runs, so UpdateRunValueLevels does nothing before
        /// InitPostLoad.
        /// </summary>
        [DontSerializeToJson] bool m_IsRunValueLevelsActive;
        /// <summary>
        /// Null means no level definitions are currently applied, which forces the next
        /// UpdateRunValueLevels call to rebuild whatever type changed.
        /// </summary>
        [DontSerializeToJson] IReadOnlyList<RunValueLevelDefinition> m_CurrentRunValueLevelDefinitions;
        /// <summary>
        /// One container per tag from LibraryRunValueLevelInstance.AllTags. Matching level
        /// definitions attach their actor data here.
        /// </summary>
        [DontSerializeToJson] Dictionary<string, DataContainer> m_ActorDataContainers;
        [DontSerializeToJson] DataContainer m_RunDataContainer;

        public RunValues()
        {
            m_Values = new Dictionary<RunValueType, float>();
            m_ActiveValueTypes = new List<RunValueType>();
            m_CachedRunSatMinValues = new Dictionary<RunValueType, float>();
            m_CachedRunSatMaxValues = new Dictionary<RunValueType, float>();
            m_ActorDataContainers = new Dictionary<string, DataContainer>();
            m_RunDataContainer = new DataContainer();
        }

        /// <summary>
        /// Every type is marked active before its value is set, because SetValue ignores inactive
        /// types. At this point the limit caches are still empty, so seeded values are not clamped,
        /// and levels are inactive, so no level rebuild happens.
        /// </summary>
        public void InitPreLoad()
        {
            AddEventListeners();
            foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
            {
                m_ActiveValueTypes.Add( runValueType );
                // An editor preference can name one type and force its starting amount, bypassing
                // the default.
                if ( runValueType == TextBasedEditorPrefs.GetCustomEnum<RunValueType>( TextBasedEditorPrefsBaseType.RUN_VALUE_TYPE ) )
                {
                    SetValue( runValueType, TextBasedEditorPrefs.GetFloat( TextBasedEditorPrefsBaseType.RUN_VALUE_AMOUNT ) );
                }
                else
                {
                    float defaultValue = GetDefaultValue( runValueType );
                    // When the skip-valley preference is on, the RunRules table entry under the
                    // type's name replaces the stat default. Types missing from that table keep
                    // the stat default.
                    if ( TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.MAP_GENERATION_SKIP_VALLEY ) )
                    {
                        float skipValleyValue = 0f;
                        if ( RulesManager.GetRules<RunRules>()
                                         .m_SkipValleyRunValues.TryGetValue( runValueType.GetName(), out skipValleyValue ) )
                        {
                            defaultValue = skipValleyValue;
                        }
                    }
                    SetValue( runValueType, defaultValue );
                }
            }
        }

        /// <summary>
        /// Order matters. Limits are cached first, so values are clamped before levels are chosen.
        /// Then the per-tag containers are created and levels are enabled. Passing null forces a
        /// full level rebuild regardless of type.
        /// </summary>
        public void InitPostLoad()
        {
            UpdateCachedRunStatMinMaxValues();
            InitRunValueLevels();
            UpdateRunValueLevels( null );
        }

        /// <summary>
        /// Detaches level data before unsubscribing; must pair with InitPreLoad's
        /// AddEventListeners.
        /// </summary>
        public void Destroy()
        {
            ClearRunValueLevels();
            RemoveEventListeners();
        }

        #region Event Listeners

        public void AddEventListeners()
        {
            EventManager.AddListener<EventInventoryItemQtyChange>( HandleEventInventoryItemQtyChange );
            EventManager.AddListener<EventEnterBiome>( HandleEventEnterBiome );
            EventManager.AddListener<EventSelectBoss>( HandleEventSelectBoss );
        }

        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventInventoryItemQtyChange>( HandleEventInventoryItemQtyChange );
            EventManager.RemoveListener<EventEnterBiome>( HandleEventEnterBiome );
            EventManager.RemoveListener<EventSelectBoss>( HandleEventSelectBoss );
        }

        /// <summary>
        /// For stage coach inventories, each value is written back unchanged. That re-applies
        /// clamping and reset-at-max against the currently cached limits.
        /// </summary>
        private void HandleEventInventoryItemQtyChange( EventInventoryItemQtyChange inventoryItemQtyChangeEvent )
        {
            //if we are apart of the stage coach
            if ( SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory( inventoryItemQtyChangeEvent.m_inventory ) )
            {
                foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
                {
                    float runValueTypeChange = GetValue( runValueType );
                    SetValue( runValueType, runValueTypeChange );
                }
            }

            RunDataStats runDataStats = inventoryItemQtyChangeEvent.m_itemDef.GetRunDataStats();
            if ( runDataStats != null )
            {
                // Accumulated with |= across all types, so one matching min or max stat on the
                // item is enough to refresh the limits.
                bool uniqueRunValueType = false;
                foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
                {
                    if ( runValueType.m_MinValueRunStatType != null )
                    {
                        uniqueRunValueType |= runDataStats.StatContainer.GetHasStat( runValueType.m_MinValueRunStatType );
                    }

                    if ( runValueType.m_MaxValueRunStatType != null )
                    {
                        uniqueRunValueType |= runDataStats.StatContainer.GetHasStat( runValueType.m_MaxValueRunStatType );
                    }
                }
                if ( uniqueRunValueType )
                {
                    UpdateCachedRunStatMinMaxValues();                    
                }
            }
        }

        /// <summary>
        /// Limits are refreshed while the previous active set still applies; only after that is the
        /// active list rebuilt for the biome.
        /// </summary>
        private void HandleEventEnterBiome( EventEnterBiome biomeEnterEvent )
        {
            UpdateCachedRunStatMinMaxValues();
            BiomeDefinition biomeDefinition = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement( biomeEnterEvent.m_biomeType.GetName()  );

            m_ActiveValueTypes.Clear();

            foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
            {
                if ( biomeDefinition.DisabledRunValueTypes.Contains( runValueType ) )
                {
                    // Written directly because the active list was just cleared, so SetValue would
                    // ignore the write. No clamping, level update or change event happens for
                    // these resets.
                    m_Values[ runValueType ] = GetDefaultValue( runValueType );
                }
                else
                {
                    m_ActiveValueTypes.Add( runValueType );
                }
            }
        }

        void HandleEventSelectBoss( EventSelectBoss selectBossEvent )
        {
            UpdateCachedRunStatMinMaxValues();
        }

        #endregion

        #region GameMode Transitioning

        /// <summary>
        /// On a load straight into a biome mode, the limits are recalculated. Entering the inn
        /// activates every type, including ones the last biome disabled.
        /// </summary>
        public void OnGameModeEnterStart( GameModeType enteringGameMode, bool isLoad )
        {
            if ( isLoad && 
                 enteringGameMode.m_isInBiome )
            {
                UpdateCachedRunStatMinMaxValues();
            }

            if ( enteringGameMode == GameModeType.INN )
            {
                m_ActiveValueTypes.Clear();
                
                //if we enter the inn, we automatically make them all active for display purposes
                m_ActiveValueTypes.AddRange( CustomEnum<RunValueType>.GetInstances() );
            }
        }

        /// <summary>
        /// After leaving the Altar of Hope, limits are refreshed and then flagged types return to
        /// their default through SetValue, so types that are inactive keep their value.
        /// </summary>
        public void OnGameModeExitComplete( GameModeType exitingGameMode )
        {
            if ( exitingGameMode == GameModeType.ALTAR_OF_HOPE )
            {
                UpdateCachedRunStatMinMaxValues();
                
                foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
                {
                    if ( runValueType.m_SetToDefaultAfterAltarOfHope )
                    {
                        float defaultValue = GetDefaultValue( runValueType );
                        SetValue( runValueType, defaultValue );
                    }
                }
            }
        }
        
        #endregion

        public bool GetIsValueTypeActive( RunValueType runValueType )
        {
            return m_ActiveValueTypes.Contains( runValueType );
        }

        public float GetValue( RunValueType runValueType ) { return m_Values.TryGetValue( runValueType ); }

        public float GetMinValue( RunValueType runValueType ) { return m_CachedRunSatMinValues.TryGetValue( runValueType ); }

        public float GetMaxValue( RunValueType runValueType ) { return m_CachedRunSatMaxValues.TryGetValue( runValueType ); }

        /// <summary>
        /// Both the default and the reset value are run stat values looked up through the type's
        /// own stat types.
        /// </summary>
        public float GetDefaultValue( RunValueType runValueType )
        {
            return SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( runValueType.m_DefaultValueRunStatType );
        }

        public float GetResetValue( RunValueType runValueType )
        {
            return SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( runValueType.m_ResetValueRunStatType );
        }       

        /// <summary>
        /// A null type always passes. Otherwise the current value must be at least the amount, so a
        /// value of 5 against a cost of 5 passes.
        /// </summary>
        public bool GetHasEnoughValue( RunValueType campaignValueType, float campaignValue )
        {
            bool result = true;

            if ( campaignValueType != null )
            {
                result = GetValue( campaignValueType ) >= campaignValue;
            }

            return result;
        }

        /// <summary>
        /// Example: with min 0 and max 10, a value of 12 clamps to 10. If the type has m_ResetAtMax
        /// and the max is above zero, the stored value becomes the reset value instead, and the
        /// event is flagged as a reset.
        /// </summary>
        public void SetValue( RunValueType runValueType, float value )
        {
            if ( GetIsValueTypeActive( runValueType ))
            {
                float oldValue = m_Values.TryGetValue( runValueType );
                bool resetToMaxValue = false;
                if ( m_CachedRunSatMinValues.ContainsKey( runValueType ) &&
                     m_CachedRunSatMaxValues.ContainsKey( runValueType ) )
                {
                    float minValue = GetMinValue( runValueType );
                    float maxValue = GetMaxValue( runValueType );

                    value = Mathf.Clamp( value, minValue, maxValue );

                    if ( runValueType.m_ResetAtMax &&
                         maxValue.IsAboveZero() && value.IsEqual( maxValue ) )
                    {
                        resetToMaxValue = true;
                        value = GetResetValue( runValueType );
                    }
                }

                m_Values[ runValueType ] = value;

                // The event fires on any change, compared with IsEqual, and on every reset even
                // when the stored value ends up the same. Levels are rebuilt before dispatch.
                if ( !oldValue.IsEqual( value ) ||
                     resetToMaxValue )
                {
                    UpdateRunValueLevels( runValueType );
                    EventRunValueChanged.Trigger( runValueType, 
                                                  oldValue, 
                                                  value, 
                                                  resetToMaxValue );
                }
            }
        }

        /// <summary>
        /// A positive change is scaled by the add-percent stat; zero or a negative change is scaled
        /// by the remove-percent stat, resolved per source name. Example: +4 with a modifier of 1.5
        /// adds 6, then SetValue clamps the result.
        /// </summary>
        public void ChangeValue( RunValueType runValueType, float changeValue, SourceType sourceType )
        {
            if ( GetIsValueTypeActive( runValueType ))
            {
                RunStatType runStatType = changeValue > 0 
                                                 ? runValueType.m_AddPercentRunStatType 
                                                 : runValueType.m_RemovePercentRunStatType;

                // Stays at 1, meaning no scaling, when the type has no matching percent stat.
                float modifier = 1f;
                if ( runStatType != null )
                {
                    modifier = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( runStatType, sourceType?.GetName() );
                }

                float newValue = GetValue( runValueType ) + ( changeValue * modifier );
                SetValue( runValueType, newValue );
            }
        }

        #region Run Value Levels

        void InitRunValueLevels()
        {
            foreach ( string actorTag in LibraryRunValueLevelInstance.AllTags )
            {
                m_ActorDataContainers[ actorTag ] = new DataContainer();
            }

            m_IsRunValueLevelsActive = true;
        }

        /// <summary>
        /// Rebuilds only when levels are enabled and one of three things holds: nothing is applied
        /// yet, null was passed, or some level definition uses the changed type. A rebuild clears
        /// everything and reselects every definition whose type is active and whose value, or
        /// percentage, falls within its min and max.
        /// </summary>
        private void UpdateRunValueLevels( RunValueType runValueType )
        {
            if ( m_IsRunValueLevelsActive &&
                 ( m_CurrentRunValueLevelDefinitions == null ||
                   runValueType == null ||
                   LibraryRunValueLevelInstance.AllRunValueTypes.Contains( runValueType ) ) )
            {
                //If these were set, that means we have values that are already loaded, and we should clear it out first
                ClearRunValueLevels();
                
                m_CurrentRunValueLevelDefinitions = SingletonMonoBehaviour<Library<string, RunValueLevelDefinition>>.Instance.GetLibraryElements(
                    runValueLevelDefinition =>
                    {
                        bool isValueTypeActive = GetIsValueTypeActive( runValueLevelDefinition.m_RunValueType );

                        float checkValue = 0;
                        if ( runValueLevelDefinition.m_IsPercent )
                        {
                            // The percentage is value divided by the cached max, so a value of 3
                            // with a max of 12 checks against 0.25.
                            checkValue = GetPercentage( runValueLevelDefinition.m_RunValueType );
                        }
                        else
                        {
                            checkValue = GetValue( runValueLevelDefinition.m_RunValueType );
                        }

                        return isValueTypeActive &&
                               checkValue.IsInEpsilonRange( runValueLevelDefinition.m_Min, runValueLevelDefinition.m_Max );
                    } );

                // Each selected definition attaches its actor data to every tag it lists, and its
                // run stats to the shared run container. A tag that was not created in
                // InitRunValueLevels is logged and skipped.
                foreach ( RunValueLevelDefinition runValueLevelDefinition in m_CurrentRunValueLevelDefinitions )
                {
                    foreach ( string tag in runValueLevelDefinition.m_Tags )
                    {
                        DataContainer dataContainer = m_ActorDataContainers.TryGetValue( tag );
                        if ( dataContainer != null )
                        {
                            dataContainer.AddChild( runValueLevelDefinition.ActorDataContainer );
                        }
                        else
                        {
                            Debug.LogErrorFormat( "Run Values: Run Value Level Definition: [{0}] has tag [{1}] that is not used ",
                                                  runValueLevelDefinition.m_Id,
                                                  tag );
                        }
                    }

                    m_RunDataContainer.AddChild( runValueLevelDefinition.RunDataStats );
                }
            }
        }
        
        /// <summary>
        /// Resets the applied-definitions marker to null and empties every tag container and the
        /// run container.
        /// </summary>
        private void ClearRunValueLevels()
        {
            m_CurrentRunValueLevelDefinitions = null; 
                
            foreach ( KeyValuePair<string, DataContainer> actorDataContainers in m_ActorDataContainers )
            {
                actorDataContainers.Value.Clear();
            }
            
            m_RunDataContainer.Clear();
        }

        #endregion
        
        #region Min Max Values

        /// <summary>
        /// Types without a min or max stat type get no cache entry; the float.MinValue and
        /// float.MaxValue fallbacks stay local. Each type's limits are cached before its own
        /// SetValue runs, so a changed limit clamps that type's value at once.
        /// </summary>
        void UpdateCachedRunStatMinMaxValues()
        {
            m_CachedRunSatMinValues.Clear();
            m_CachedRunSatMaxValues.Clear();

            //Update the cached RunStatMin and RunStatMax values
            foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
            {
                float minValue = float.MinValue;
                float maxValue = float.MaxValue;
                if ( runValueType.m_MinValueRunStatType != null )
                {
                    minValue = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( runValueType.m_MinValueRunStatType );
                    m_CachedRunSatMinValues[ runValueType ] = minValue;
                }

                if ( runValueType.m_MaxValueRunStatType != null )
                {
                    maxValue = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( runValueType.m_MaxValueRunStatType );
                    m_CachedRunSatMaxValues[ runValueType ] = maxValue;
                }

                //update the values to properly reflect any updated min / max
                float currentValue = GetValue( runValueType );

                SetValue( runValueType, currentValue );
            }
        }

        public float GetPercentage( RunValueType campaignValueType )
        {
            return GetValue( campaignValueType ) / GetMaxValue( campaignValueType );
        }

        #endregion

        #region Actor Data

        public DataContainer GetActorData( string actorTag )
        {
            return m_ActorDataContainers.TryGetValue( actorTag );
        }

        #endregion

        #region Transaction

        /// <summary>
        /// The multiplier is the STORE_COST_BUY_MULTIPLIER stat, resolved under the definition's
        /// store cost id.
        /// </summary>
        public float GetTransactionCostMultiplier( RunValueTransactionDefinition runValueTransactionDefinition )
        {
            return SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( RunStatType.STORE_COST_BUY_MULTIPLIER, runValueTransactionDefinition.m_StoreCostMultiplierId );
        }

        /// <summary>
        /// The value after the transaction must stay strictly above the min, tested with
        /// IsAboveZero, and no higher than the max. The cost must also be affordable. Example: min
        /// 0, current 3 and an amount of -3 gives 0, which fails. The check adds the raw amount,
        /// whereas DoTransaction scales it through ChangeValue.
        /// </summary>
        public bool CanDoTransaction( SourceDefinition<RunValueTransactionDefinition> sourceRunValueTransaction )
        {
            bool result = true;

            //if it is a transaction, we add in the min/max values
            float minValue = GetMinValue( sourceRunValueTransaction.Definition.m_RunValueType );
            float maxValue = GetMaxValue( sourceRunValueTransaction.Definition.m_RunValueType );
            float curValue = GetValue( sourceRunValueTransaction.Definition.m_RunValueType ) + sourceRunValueTransaction.Definition.m_TransactionAmount;

            result &= ( curValue - minValue ).IsAboveZero() && maxValue - curValue >= 0;

            float cost = GetTransactionCostMultiplier( sourceRunValueTransaction.Definition );
            result &= CostCalculation.CanAffordCost( sourceRunValueTransaction.Definition.TransactionCost, cost );

            return result;
        }

        /// <summary>
        /// Does not call CanDoTransaction itself. It applies the value change, which may be scaled
        /// and clamped, and then spends the cost, both attributed to the transaction's source.
        /// </summary>
        public void DoTransaction( SourceDefinition<RunValueTransactionDefinition> sourceRunValueTransaction )
        {
            ChangeValue( sourceRunValueTransaction.Definition.m_RunValueType, sourceRunValueTransaction.Definition.m_TransactionAmount, sourceRunValueTransaction.SourceType );

            //Process the transaction costs
            float cost = GetTransactionCostMultiplier( sourceRunValueTransaction.Definition );
            CostCalculation.AttemptSpendCost( sourceRunValueTransaction.Definition.TransactionCost, cost, sourceRunValueTransaction.SourceType );
        }

        #endregion

        /// <summary>
        /// The run container that UpdateRunValueLevels fills with the run stats of matching levels.
        /// </summary>
        public DataContainer RunDataContainer => m_RunDataContainer;
        
        #region IJsonSerializable

        /// <summary>
        /// Saves every entry in the value dictionary under its type name inside a single "values"
        /// object.
        /// </summary>
        public JToken SaveToJson()
        {
            var data = new JObject();

            var values = new JObject();
            foreach ( KeyValuePair<RunValueType, float> item in m_Values )
            {
                values[ item.Key.GetName() ] = item.Value;
            }

            data[ JSON_KEY_VALUES ] = values;
            
            return data;
        }

        /// <summary>
        /// Only names found in the data are applied, and they go through SetValue. Inactive types
        /// are skipped, and clamping uses whatever limits are cached at that moment; InitPostLoad
        /// re-clamps after refreshing them.
        /// </summary>
        public void LoadFromJson( JObject data )
        {
            var values = data.GetValue( JSON_KEY_VALUES ) as JObject;

            foreach ( RunValueType runValueType in CustomEnum<RunValueType>.GetInstances() )
            {
                string name = runValueType.GetName();

                if ( values.ContainsKey( name ) )
                {
                    SetValue( runValueType, values[ name ].Value<float>() );
                }
            }
        }

        #endregion
    }
}
