/*
 * Tracks one act out's cooldown as a counter that DecrementCooldownDuration counts down; the
 * instance reports cooling down while the counter is above zero and can be tied to one performer
 * or, with guid 0, to all performers.
 */
using Assets.Code.Duration;

namespace Assets.Code.ActOut
{
public class ActOutCooldownInstance
{
    private uint m_PerformerActorGuid;
    public readonly ActOutDefinition m_ActOutDefinition;
    public readonly DurationType m_CooldownDurationType;
    private int m_CooldownDurationAmountRemaining;

    public ActOutCooldownInstance()
    {
    }
    
    public ActOutCooldownInstance(uint performerActorGuid, ActOutDefinition actOutDefinition, 
        DurationType cooldownDurationType, int cooldownDurationAmount)
    {
        m_PerformerActorGuid = performerActorGuid;
        m_ActOutDefinition = actOutDefinition;
        m_CooldownDurationType = cooldownDurationType;
        m_CooldownDurationAmountRemaining = cooldownDurationAmount;
    }
    
    public bool GetIsCoolingDown()
    {
        return m_CooldownDurationAmountRemaining > 0;
    }
    
    public void DecrementCooldownDuration()
    {
        m_CooldownDurationAmountRemaining--;
    }
    
    public bool GetIsPerformerCoolingDown(uint performerActorGuid)
    {
        // A stored guid of 0 matches every performer, so the cooldown blocks anyone; otherwise
        // only the same guid matches.
        bool actorIsCoolingDown = true;
        if (m_PerformerActorGuid != 0u)
        {
           actorIsCoolingDown = m_PerformerActorGuid == performerActorGuid; 
        }
        return actorIsCoolingDown;
    }
} 
}
