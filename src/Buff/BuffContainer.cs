/*
 * Keeps an actor's buff instances and rebuilds the combined data they contribute. A root
 * DataContainer holds two children: one for this container's own instances, tagged with the BUFF
 * source type, and one for external buffs collected from the actor's data for each of its source
 * types. RefreshActiveBuffs clears and refills both children. Each buff's condition is checked
 * against either the owner's condition input or a skill input, and met buffs attach their stats
 * and effects. Own instances that fail and are flagged for removal are then dropped. InitInternal
 * must run before a refresh, because it creates the owner's condition input.
 */
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Buff.Events;
using Assets.Code.Condition;
using static Assets.Code.Condition.ConditionCalculation;
using Assets.Code.Data;
using Assets.Code.Math;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Buff
{
    public class BuffContainer : ActorContainer<BuffInstance, BuffDefinition>
    {
        /// <summary>
        /// Created from ActorInstance in InitInternal and nulled in DestroyInternal. Used as the
        /// default input when a buff's condition is checked.
        /// </summary>
        private ConditionCalculation.Input m_OwnerConditionCalculatedInput;
        private DataContainer m_DataContainer;
        private DataContainer m_InstanceDataContainer;
        private DataContainer m_ExternalDataContainer;

        /// <summary>
        /// Builds the fixed tree once: the root holds the instance-buff container and the
        /// external-buff container. Refreshes clear these children rather than replacing them, so
        /// readers holding the root keep seeing current data.
        /// </summary>
        public BuffContainer()
        {
            m_DataContainer = new DataContainer();

            m_InstanceDataContainer = new DataContainer(SourceType.BUFF);
            m_DataContainer.AddChild(m_InstanceDataContainer);

            m_ExternalDataContainer = new DataContainer();
            m_DataContainer.AddChild(m_ExternalDataContainer);
        }

        protected override void InitInternal()
        {
            m_OwnerConditionCalculatedInput = new ConditionCalculation.Input(ActorInstance);
        }

        protected override void DestroyInternal()
        {
            m_OwnerConditionCalculatedInput = null;

            m_DataContainer.Clear();
            m_InstanceDataContainer.Clear();
            m_ExternalDataContainer.Clear();
        }

        protected override void OnChangeNumberOfInstancesInternal()
        {
        }

        protected override void OnBeforeDecrementDurations()
        {
        }

        protected override void OnDecrementDuration(BuffInstance buffInstance)
        {
        }

        protected override void OnAfterDecrementDurations()
        {
        }

        /// <summary>
        /// The added event reports the instance's own source fields, and only when the caller asks
        /// for an event.
        /// </summary>
        protected override void OnAddedInstance(BuffInstance combatContainerInstance, bool sendEvent)
        {
            if (sendEvent)
            {
                EventBuffAdded.Trigger(combatContainerInstance.SourceActorGuid, ActorInstance.m_ActorGuid, combatContainerInstance.Definition, combatContainerInstance.SourceType, combatContainerInstance.SourceId);
            }
        }

        /// <summary>
        /// Unlike the added event, this reports the source values passed to the removal call, not
        /// the ones stored on the instance.
        /// </summary>
        protected override void OnRemovedInstance(BuffInstance combatContainerInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent)
        {
            if (sendEvent)
            {
                EventBuffRemoved.Trigger(ActorInstance.m_ActorGuid, combatContainerInstance.Definition, sourceType, sourceId, sourceActorGuid);
            }
        }

        protected override bool GetIsCombatSpecificInternal()
        {
            return false;
        }

        protected override bool GetIsBlockingValid(BuffDefinition buffDefinition)
        {
            return true;
        }

        protected override void OnLoadFromJson()
        {
        }

        /// <summary>
        /// Wraps the definition in a new instance owned by this actor and always requests the added
        /// event.
        /// </summary>
        public void Add(BuffDefinition buffDefinition, bool isLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            Add(new BuffInstance(buffDefinition, ActorInstance, sourceType, sourceId, sourceActorGuid), isLockedTeamPosition, true);
        }

        /// <summary>
        /// Returns false without touching dataContainer when the buff is locked or its condition is
        /// met zero times. Otherwise stats are attached once per met count, while effects and token
        /// ignores are attached once. For example, a met count of 3 adds stats three times when
        /// ConditionApplyMultiple is true, and once when it is false.
        /// </summary>
        private bool ActivateBuff(ConditionCalculation.Input buffConditionCalculateInput, BuffDefinition buffDefinition, DataContainer dataContainer)
        {
            bool appliedBuff = false;

            if (buffDefinition.GetIsUnlocked() == true)
            {
                int conditionMetCount = ConditionCalculation.GetConditionMetCount(buffDefinition.ConditionDefinition, buffConditionCalculateInput);

                if (conditionMetCount > 0)
                {
                    appliedBuff = true;

                    if (buffDefinition.ConditionApplyMultiple == false)
                    {
                        conditionMetCount = MathUtils.Min(conditionMetCount, 1);
                    }

                    for (int iBuffAdd = 0; iBuffAdd < conditionMetCount; iBuffAdd++)
                    {
                        dataContainer.AddChild(buffDefinition.ActorDataStats);
                        dataContainer.AddChild(buffDefinition.RunDataStats);
                    }

                    dataContainer.AddChild(buffDefinition.ActorDataEffects);

                    AddPersistentTokenIgnores(buffDefinition.TokenIgnores);
                }
            }

            return appliedBuff;
        }

        /// <summary>
        /// Uses the owner's input unless the source type or the condition calls for the skill
        /// input, and even then only when a skill input was given. For example, a TARGET condition
        /// with a null skill input still falls back to the owner's input.
        /// </summary>
        private ConditionCalculation.Input GetConditionCalculationInputForSourceType(IConditionDefinition condition, SourceType sourceType, ConditionCalculation.Input ownerConditionCalculationInput, ConditionCalculation.Input skillConditionCalculationInput)
        {
            ConditionCalculation.Input result = ownerConditionCalculationInput;

            bool useSkill = false;
            if ((sourceType != null) && (sourceType.m_IsSkillConditionCalculationInputValid == true))
            {
                useSkill = true;
            }
            if (condition != null)
            {
                if ((condition.ConditionType.m_ConditionCalculationType == ConditionCalculationType.SKILL) ||
                    (condition.ConditionActorType == ConditionActorType.TARGET) ||
                    (condition.ConditionActorType == ConditionActorType.TARGET_NEIGHBOR_BACK) ||
                    (condition.ConditionActorType == ConditionActorType.TARGET_NEIGHBOR_FRONT))
                {
                    useSkill = true;
                }
            }

            if ((useSkill == true) && (skillConditionCalculationInput != null))
            {
                result = skillConditionCalculationInput;
            }

            return result;
        }

        public void RefreshActiveBuffs()
        {
            RefreshActiveBuffs(null);
        }
        /// <summary>
        /// Token ignores are cleared here because ActivateBuff adds them again for every buff that
        /// is met. A buff that is no longer met therefore stops contributing them.
        /// </summary>
        public void RefreshActiveBuffs(ConditionCalculation.Input skillConditionCalculateInput)
        {
            m_InstanceDataContainer.Clear();
            ClearPersistentTokenIgnores();

            int numberOfInstances = GetNumberOfInstances();
            for (int iInstance = 0; iInstance < numberOfInstances; iInstance++)
            {
                BuffInstance buffInstance = GetInstanceAtIndex(iInstance);

                ConditionCalculation.Input conditionCalculateInput = GetConditionCalculationInputForSourceType(buffInstance.Definition.ConditionDefinition, buffInstance.SourceType, m_OwnerConditionCalculatedInput, skillConditionCalculateInput);

                if (!ActivateBuff(conditionCalculateInput, buffInstance.Definition, m_InstanceDataContainer))
                {
                    if (buffInstance.Definition.m_RemoveIfConditionNotMet)
                    {
                        buffInstance.SetShouldRemove();
                    }
                }
            }

            // Instances are only marked inside the loop and removed afterwards, so the index walk
            // over the count taken before the loop stays valid. Failed buffs added nothing this
            // pass, so removing them leaves no stale data behind.
            RemoveAllInstances(buffInstance => { return buffInstance.GetShouldRemove(ActorInstance); }, SourceType.BUFF, null, 0, true);

            // EXTERNAL BUFFS
            m_ExternalDataContainer.Clear();

            // External buffs get one child container per source type, tagged with that type, and a
            // type whose sum has no buffs gets no child. A failed activation here is simply
            // skipped; nothing is removed.
            IReadOnlyList<SourceType> sourceTypes = ActorInstance.GetUniqueSourceTypes();
            foreach (SourceType sourceType in sourceTypes)
            {
                DataExternalBuffs dataExternalBuffs = new DataExternalBuffs();
                ActorInstance.ActorData.GetDataContainerSum(ref dataExternalBuffs, sourceType);

                if (dataExternalBuffs.GetBuffs().Count > 0)
                {
                    DataContainer dataContainer = new DataContainer(sourceType);
                    foreach (BuffDefinition buffDefinition in dataExternalBuffs.GetBuffs())
                    {
                        ConditionCalculation.Input conditionCalculateInput = GetConditionCalculationInputForSourceType(buffDefinition.ConditionDefinition, sourceType, m_OwnerConditionCalculatedInput, skillConditionCalculateInput);
                        ActivateBuff(conditionCalculateInput, buffDefinition, dataContainer);
                    }
                    m_ExternalDataContainer.AddChild(dataContainer);
                }
            }
        }

        /// <summary>
        /// Root of the tree, holding both the instance-buff data and the external-buff data.
        /// </summary>
        public DataContainer DataContainer
        {
            get { return m_DataContainer; }
        }
    }
}
