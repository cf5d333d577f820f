/*
 * Keeps one act out queue per queue type and drives them from game events. Battle turn and round
 * changes and reaching a node count cooldowns down, battle results and leaving combat clear the
 * combat queue, and relationship, quirk and death events remove queued entries. InitPreLoad
 * subscribes to the events and Destroy unsubscribes, so the two must be paired. Potential act outs
 * are announced through EventQueuePotentialActOuts rather than queued here, while QueueActOut
 * places a concrete act out in the queue its type names. Lookups by a queue type that has no queue
 * do nothing, or report no queued elements.
 */
using System.Collections.Generic;
using Assets.Code.ActOut.Events;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Quirk.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.ActOut
{
public class ActOutManager : IRunSaveFileTarget
{
    /// <summary>
    /// Built once in the constructor and searched by each queue's m_Type; lookup does not depend on
    /// list order.
    /// </summary>
    private System.Collections.Generic.List<ActOutQueue> m_ActOutQueues;
    
    public ActOutManager()
    {
        m_ActOutQueues = new System.Collections.Generic.List<ActOutQueue>();
        // Casts 0 to 3 into ActOutQueueType, giving four queues whose types are those four values;
        // a queue type outside them has no queue, and lookups for it return null.
        for (int i = 0; i < 4; ++i)
        {
            ActOutQueueType actOutQueueType = (ActOutQueueType)i;
            m_ActOutQueues.Add(new ActOutQueue(actOutQueueType));
        }
    }
    
    public void InitPreLoad()
    {
        AddEventListeners();
    }
    
    public void InitPostLoad()
    {
    }
    
    public void Destroy()
    {
        RemoveEventListeners();
    }

    private void AddEventListeners()
    {
        EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
        EventManager.AddListener<EventBattleResult>(HandleEventBattleResult);
        EventManager.AddListener<EventSkillTargetSelected>(
            HandleEventSkillTargetSelected, false, 1000);
        EventManager.AddListener<EventReachedNode>(HandleEventReachedNode, false, 1000);
        EventManager.AddListener<EventBattleEndRound>(HandleEventBattleEndRound);
        EventManager.AddListener<Affinity.Events.EventAffinityRelationshipCanceled>(
            HandleEventAffinityRelationshipCanceled);
        EventManager.AddListener<Affinity.Events.EventAffinityConnectionDestroyed>(
            HandleEventAffinityConnectionDestroyed);
        EventManager.AddListener<EventQuirkRemoved>(HandleEventQuirkRemoved);
        EventManager.AddListener<EventActorDeath>(HandleEventActorDeath);
    }
    
    private void RemoveEventListeners()
    {
        EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
        EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
        EventManager.RemoveListener<EventSkillTargetSelected>(HandleEventSkillTargetSelected);
        EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
        EventManager.RemoveListener<EventBattleEndRound>(HandleEventBattleEndRound);
        EventManager.RemoveListener<Affinity.Events.EventAffinityRelationshipCanceled>(
            HandleEventAffinityRelationshipCanceled);
        EventManager.RemoveListener<Affinity.Events.EventAffinityConnectionDestroyed>(
            HandleEventAffinityConnectionDestroyed);
        EventManager.RemoveListener<EventQuirkRemoved>(HandleEventQuirkRemoved);
        EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
    }
    
    private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
    {
        // Both checks run, so a single change from END_TURN to START_TURN counts down turn-end
        // cooldowns first and then turn-start ones.
        if (battleStateChangedEvent.m_FromBattleState == BattleState.END_TURN)
        {
            UpdateCooldowns(Duration.DurationType.EVERY_TURN_END);
        }
        
        if (battleStateChangedEvent.m_ToBattleState == BattleState.START_TURN)
        {
            UpdateCooldowns(Duration.DurationType.EVERY_TURN_START);
        }
    }
    
    private void HandleEventBattleResult(EventBattleResult battleResultEvent)
    {
        // Clears combat act outs together with their history once a battle has a result.
        ClearQueue(ActOutQueueType.COMBAT, true);
    }
    
    private void HandleEventSkillTargetSelected(EventSkillTargetSelected skillTargetSelectedEvent)
    {
        SelectNextActOut(ActOutQueueType.COMBAT);
    }
    
    private void HandleEventReachedNode(EventReachedNode reachedNodeEvent)
    {
        // Node cooldowns are counted before the banter queue is emptied; banter history is kept
        // across nodes.
        UpdateCooldowns(Duration.DurationType.NODE);
        ClearQueue(ActOutQueueType.BANTER, false);
    }
    
    private void HandleEventBattleEndRound(EventBattleEndRound battleEndRoundEvent)
    {
        UpdateCooldowns(Duration.DurationType.ROUND_END);
    }
    
    private void HandleEventAffinityRelationshipCanceled(
        Affinity.Events.EventAffinityRelationshipCanceled affinityRelationshipCanceled)
    {
        // The same guid list is passed as both the performer and the target list, with the
        // relationship id as the source.
        RemoveActOutElements(affinityRelationshipCanceled.m_ActorGuids, 
            affinityRelationshipCanceled.m_ActorGuids, 
            Source.SourceType.RELATIONSHIP, affinityRelationshipCanceled.m_AffinityRelationshipId);
    }
    
    private void HandleEventAffinityConnectionDestroyed(
        Affinity.Events.EventAffinityConnectionDestroyed affinityConnectionDestroyedEvent)
    {
        RemoveActOutElements(affinityConnectionDestroyedEvent.m_ActorGuids,
            affinityConnectionDestroyedEvent.m_ActorGuids, 
            Source.SourceType.RELATIONSHIP, affinityConnectionDestroyedEvent.m_AffinityRelationshipId);
    }
    
    private void HandleEventQuirkRemoved(EventQuirkRemoved quirkRemovedEvent)
    {
        // Wraps the single actor in a list and passes null for the targets, with the quirk id as
        // the source.
        List<uint> actorGuids = new List<uint>();
        actorGuids.Add(quirkRemovedEvent.m_ActorGuid);
        RemoveActOutElements(actorGuids, null, 
            Source.SourceType.QUIRK, quirkRemovedEvent.m_QuirkId);
    }
    
    private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
    {
        // A dying actor is removed from every queue through the guid-only overload.
        RemoveActOutElements(actorDeathEvent.m_DyingActorGuid);
    }
    
    public Newtonsoft.Json.Linq.JToken SaveToJson()
    {
        // Saved and restored field by field through JsonSerializationUtils.
        return JsonSerializationUtils.PerFieldToJson(this);
    }

    public void LoadFromJson(Newtonsoft.Json.Linq.JObject data)
    {
        JsonSerializationUtils.PerFieldApplyTo(this, data);
    }
    
    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
    {
        // On load nothing is cleared or seeded, so the restored queue state stays as saved;
        // otherwise entering the inn clears banter with history and entering combat sets random
        // start cooldowns.
        if (!isLoad)
        {
            if (enteringGameMode == GameModeType.INN)
            {
                ClearQueue(ActOutQueueType.BANTER, true);
            }

            if (enteringGameMode == GameModeType.COMBAT)
            {
                SetRandomStartCooldowns(ActOutQueueType.COMBAT);
            }
        }
    }
    
    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
        if (exitingGameMode == GameModeType.COMBAT)
        {
            ClearQueue(ActOutQueueType.COMBAT, true);
        }
    }
    
    /// <summary>
    /// Searches the queues in order for the matching type; returns false when no queue has that
    /// type.
    /// </summary>
    public bool GetHasQueuedElements(ActOutQueueType type)
    {
        bool hasQueuedElements = false;
        foreach (ActOutQueue actOutQueue in m_ActOutQueues)
        {
            if (actOutQueue.m_Type == type)
            {
                hasQueuedElements = actOutQueue.GetHasQueuedElements();
                break;
            }
        }
        return hasQueuedElements;
    }
    
    private ActOutQueue GetActOutQueueFromType(ActOutQueueType type)
    {
        ActOutQueue actOutQueue = null;
        foreach (ActOutQueue element in m_ActOutQueues)
        {
            if (element.m_Type == type)
            {
                actOutQueue = element;
                break;
            }
        }
        return actOutQueue;
    }

    public void QueuePotentialActOuts(
        ActOutType actoutType, 
        uint performerActorGuid)
    {
        // These shorter overloads pass the performer as the target too, and null for the parameter
        // objects they don't take.
        QueuePotentialActOuts(actoutType,
            performerActorGuid,
            performerActorGuid,
            null,
            null,
            null);
    }
    public void QueuePotentialActOuts(
        ActOutType actoutType, 
        uint performerActorGuid, 
        ActOutSkillParameters skillParameters)
    {
        QueuePotentialActOuts(actoutType,
            performerActorGuid,
            performerActorGuid,
            skillParameters,
            null,
            null);
    }
    
    public void QueuePotentialActOuts(
        ActOutType actoutType, 
        uint performerActorGuid, 
        ActOutStoryParameters storyParameters)
    {
        QueuePotentialActOuts(actoutType,
            performerActorGuid,
            performerActorGuid,
            null,
            storyParameters,
            null);
    }

    /// <summary>
    /// Here the one guid is the target and fills both roles.
    /// </summary>
    public void QueuePotentialActOuts(
        ActOutType actoutType,
        uint targetActorGuid,
        ActOutRestItemParameters restItemParameters)
    {
        QueuePotentialActOuts(actoutType,
            targetActorGuid,
            targetActorGuid,
            null,
            null,
            restItemParameters);
    }

    public void QueuePotentialActOuts(
        ActOutType actoutType, 
        uint performerActorGuid, 
        uint targetActorGuid, 
        ActOutSkillParameters skillParameters, 
        ActOutStoryParameters storyParameters,
        ActOutRestItemParameters restItemParameters
    )
    {
        // When the AFFINITY_DISABLE editor pref is on, nothing is announced.
        if (TextBasedEditorPrefs.GetBool(
                TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
        {
            return;
        }
        // Only raises EventQueuePotentialActOuts with all six values; no queue is touched here.
        EventQueuePotentialActOuts.Trigger(actoutType, performerActorGuid, targetActorGuid, 
            skillParameters, storyParameters, restItemParameters);
    }
    
    public void QueueActOut(uint performerActorGuid, uint targetActorGuid, 
        Source.SourceDefinition<ActOutDefinition> sourceActOut)
    {
        if (TextBasedEditorPrefs.GetBool(
                TextBasedEditorPrefsBaseType.AFFINITY_DISABLE))
        {
            return;
        }
        // The definition's act out type picks the queue, so an act out always goes to the queue
        // its type names; with no matching queue it is dropped.
        ActOutQueue actOutQueue = GetActOutQueueFromType(
            sourceActOut.Definition.m_Type.m_ActOutQueueType);
        
        if(actOutQueue != null)
        {
            actOutQueue.QueueActOut(performerActorGuid, targetActorGuid, sourceActOut);
        }
    }
    
    public void RemoveActOutElements(uint actorGuid)
    {
        foreach (ActOutQueue actOutQueue in m_ActOutQueues)
        {
            actOutQueue.RemoveActOutElements(actorGuid);
        }
    }
    
    /// <summary>
    /// Forwards the filters unchanged to every queue; a null target list, as from quirk removal, is
    /// handed on as is.
    /// </summary>
    public void RemoveActOutElements(
        System.Collections.Generic.IReadOnlyList<uint> performerActorGuids,
        System.Collections.Generic.IReadOnlyList<uint> targetActorGuids,
        Source.SourceType sourceType, 
        string sourceId)
    {
        foreach (ActOutQueue actOutQueue in m_ActOutQueues)
        {
            actOutQueue.RemoveActOutElements(performerActorGuids, 
                targetActorGuids, sourceType, sourceId);
        }
    }
    
    /// <summary>
    /// clearHistory is forwarded to ActOutQueue.Clear; battle results, leaving combat and entering
    /// the inn pass true, and reaching a node passes false.
    /// </summary>
    private void ClearQueue(ActOutQueueType actOutQueueType, bool clearHistory)
    {
        ActOutQueue actOutQueue = GetActOutQueueFromType(actOutQueueType);
        if(actOutQueue != null)
        {
            actOutQueue.Clear(clearHistory);
        }
    }
    
    /// <summary>
    /// Combat selection runs on every selected skill target; other queue types are selected only
    /// when a caller asks.
    /// </summary>
    public void SelectNextActOut(ActOutQueueType actOutQueueType)
    {
        ActOutQueue actOutQueue = GetActOutQueueFromType(actOutQueueType);
        if (actOutQueue != null)
        {
            actOutQueue.SelectNextActOut();
        }
    }
    
    private void SetRandomStartCooldowns(ActOutQueueType actOutQueueType)
    {
        ActOutQueue actOutQueue = GetActOutQueueFromType(actOutQueueType);
        if (actOutQueue != null)
        {
            actOutQueue.SetRandomStartCooldowns();
        }
    }
    
    /// <summary>
    /// Passes the duration type to every queue, not only the combat one.
    /// </summary>
    private void UpdateCooldowns(Duration.DurationType durationType)
    {
        foreach (ActOutQueue actOutQueue in m_ActOutQueues)
        {
            actOutQueue.UpdateActOutCooldowns(durationType);
        }
    }
}
}
