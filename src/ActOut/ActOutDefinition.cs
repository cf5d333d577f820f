/*
 * Describes one act out loaded from CSV text: selection tags, chance, priority and limits, three
 * paired cooldowns, the actor and act out type it uses, and lists of conditions and effects. The
 * constructor creates every list and hands the text to CsvUtils.ParseText, whose callback parses
 * the effect and condition keys into the private lists. Validate then checks the combination of
 * fields and logs each problem. Callers read the parsed lists through read-only properties and
 * test cooldowns through the Has properties, which need both a duration type and a positive
 * amount.
 */
using Assets.Code.Condition;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.ActOut
{
public class ActOutDefinition : SerializedLibraryElement<ActOutDefinition>,
    System.IEquatable<ActOutDefinition>
{
    public readonly System.Collections.Generic.IReadOnlyList<string> m_Tags;
    public readonly float m_Chance;
    public readonly int m_Priority;
    public readonly int m_SourceTypeLimit;
    public readonly int m_SourceIdLimit;
    private readonly bool m_IsZoomIn;

    // The normal cooldown on the sourceActOut by which it cant be selected again
    public readonly DurationType m_SelectCooldownDurationType;
    public readonly int m_SelectCooldownDurationAmount;
    public readonly System.Collections.Generic.IReadOnlyList<string> m_SelectDelayTags;
    
    // The first time this actor has the act out, it waits this cooldown before it can be selected
    public readonly DurationType m_RandomStartCooldownDurationType;
    public readonly int m_RandomStartCooldownDurationAmount;
    
    // The cooldown before this actor can use another act out after selecting this one
    public readonly DurationType m_DelayCooldownDurationType;
    public readonly int m_DelayCooldownDurationAmount;
    
    // The type of action and what data is set by that action
    public readonly ActOutActorType m_ActorType = ActOutActorType.COUNT;
    public readonly ActOutType m_Type;
    public readonly string m_DisplayType;
    public readonly bool m_IsFriendly;
    public readonly bool m_IsParticipating;
    public readonly bool m_IsHit;
    public readonly bool m_IsMiss;
    public readonly System.Collections.Generic.IReadOnlyList<string> m_AdditionalSkillTags;
    public readonly System.Collections.Generic.IReadOnlyList<string> m_StoryTags;
    public readonly System.Collections.Generic.IReadOnlyList<string> m_RestItemTags;
    
    /// <summary>
    /// Both flags start true, so a definition that never sets them counts as valid for multihit and
    /// guarding.
    /// </summary>
    public readonly bool m_IsMultihitValid = true;
    public readonly bool m_IsGuardingValid = true;
    
    /// <summary>
    /// Kept mutable and private because the parse callback appends to them; outside code sees them
    /// only through the read-only properties below.
    /// </summary>
    private System.Collections.Generic.List<ConditionDefinition> m_AnyConditions;
    private System.Collections.Generic.List<ConditionDefinition> m_AllConditions;
    private System.Collections.Generic.List<EffectDefinition> m_Effects;
    public readonly int m_EffectApplyLimit;
    public readonly bool m_EffectSwapPerformerAndTarget;
    public readonly bool m_BarkSwapPerformerAndTarget;
    
    /// <summary>
    /// Every list is created before parsing, so the callback and the properties never meet null,
    /// and a definition without those keys keeps empty lists.
    /// </summary>
    public ActOutDefinition(string id, string csvText) : base(id)
    {
        m_Tags = new System.Collections.Generic.List<string>();
        m_SelectDelayTags = new System.Collections.Generic.List<string>();
        m_AdditionalSkillTags = new System.Collections.Generic.List<string>();
        m_AnyConditions = new System.Collections.Generic.List<ConditionDefinition>();
        m_AllConditions = new System.Collections.Generic.List<ConditionDefinition>();
        m_Effects = new System.Collections.Generic.List<EffectDefinition>();
        m_StoryTags = new System.Collections.Generic.List<string>();
        m_RestItemTags = new System.Collections.Generic.List<string>();
        
        // The instance itself is passed to the parser; the callback handles only the effects,
        // any_conditions and all_conditions keys and returns false for every other key, leaving
        // those to CsvUtils.ParseText.
        CsvUtils.ParseText(csvText, id, this, true,
            (string key, string[] cells) =>
            {
                bool success = false;
                if (!success)
                {
                    switch(key)
                    {
                        case "effects":
                            success = EffectParse.ParseCellsIntoEffects(cells, 
                                GetType(), m_Id, m_Effects);
                            break;
                        case "any_conditions":
                            success = ConditionParse.ParseCellsIntoConditions(cells, 
                                GetType(), m_Id, m_AnyConditions);
                            break;
                        case "all_conditions":
                            success = ConditionParse.ParseCellsIntoConditions(cells, 
                                GetType(), m_Id, m_AllConditions);
                            break;
                    }
                }
                return success;
            });
    }
    
    /// <summary>
    /// Does nothing; parsing and list setup happen in the constructor.
    /// </summary>
    public void Init()
    {
    }

    /// <summary>
    /// Runs every check even after one fails, so a single pass logs all problems; the result is
    /// true only if none failed.
    /// </summary>
    public override bool Validate()
    {
        bool valid = true;
        // An additional-skill act out needs at least one tag to pick a skill from.
        if (m_Type == ActOutType.SKILL_ADDITIONAL && ListUtils.IsEmpty(m_AdditionalSkillTags))
        {
            UnityEngine.Debug.LogErrorFormat(
                "ActOut: {0} has no m_AdditionalSkillTags and will not be able to " +
                "select an act out skill", m_Id);
            valid = false;
        }
        
        if (!m_Type.m_CanZoomIn && m_IsZoomIn)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_IsZoomIn but type cant zoom in ",
                m_Id);
            valid = false;
        }
        
        // Skill act outs must name the performer, the target or self; other actor types are
        // accepted only for non-skill data.
        if (m_ActorType == ActOutActorType.COUNT)
        {
            UnityEngine.Debug.LogErrorFormat(
                "ActOut: {0} has no actor type needs to be set",
                m_Id);
            valid = false;
        }
        else if (m_Type.m_ActOutDataType == ActOutDataType.SKILL 
                 && m_ActorType != ActOutActorType.PERFORMER
                 && m_ActorType != ActOutActorType.TARGET
                 && m_ActorType != ActOutActorType.SELF)
        {
            UnityEngine.Debug.LogErrorFormat(
                "ActOut: {0} has a invalid m_ActorType for skill actout, needs to be " +
                "PERFORMER or TARGET or SELF",
                m_Id);
            valid = false;
        }
        
        if (m_IsHit && m_IsMiss)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has both hit and miss set to true, only " +
                "one should be set", m_Id);
            valid = false;
        }
        
        // Each cooldown comes as a type and an amount that must be set together: a type set with
        // amount 0 fails, and so does amount 3 with no type.
        if (m_SelectCooldownDurationType != null 
            && m_SelectCooldownDurationAmount == 0)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_ApplyCooldownDurationAmount but " +
                "no m_SelectCooldownDurationAmount", m_Id);
            valid = false;
        }
        if (m_SelectCooldownDurationAmount > 0
            && m_SelectCooldownDurationType == null)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_SelectCooldownDurationAmount but " +
                "no m_ApplyCooldownDurationAmount", m_Id);
            valid = false;
        }
        
        if (m_RandomStartCooldownDurationType != null 
            && m_RandomStartCooldownDurationAmount == 0)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_RandomStartCooldownDurationType " +
                "but no m_RandomStartCooldownDurationAmount", m_Id);
            valid = false;
        }
        if (m_RandomStartCooldownDurationAmount > 0
            && m_RandomStartCooldownDurationType == null)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_RandomStartCooldownDurationAmount " +
                "but no m_RandomStartCooldownDurationType", m_Id);
            valid = false;
        }
        
        if (m_DelayCooldownDurationType != null && m_DelayCooldownDurationAmount == 0)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_DelayCooldownDurationType but " +
                "no m_DelayCooldownDurationAmount", m_Id);
            valid = false;
        }
        if (m_DelayCooldownDurationAmount > 0 && m_DelayCooldownDurationType == null)
        {
            UnityEngine.Debug.LogErrorFormat("ActOut: {0} has m_DelayCooldownDurationAmount but " +
                "no m_DelayCooldownDurationType", m_Id);
            valid = false;
        }
        return valid;
    }
    
    /// <summary>
    /// Equality compares ids alone, so two definitions with the same id are equal whatever their
    /// other fields hold.
    /// </summary>
    public bool Equals(ActOutDefinition actOutDefinition)
    {
        return m_Id == actOutDefinition.m_Id;
    }
    
    /// <summary>
    /// Amount 0 or a missing type means no cooldown: a definition with a type set and amount 2
    /// reports true, one with amount 2 and no type reports false.
    /// </summary>
    public bool HasSelectCooldown
    {
        get { return m_SelectCooldownDurationType != null && m_SelectCooldownDurationAmount > 0; }
    }
    
    public bool HasRandomStartCooldown
    {
        get { return m_RandomStartCooldownDurationType != null 
                     && m_RandomStartCooldownDurationAmount > 0; }
    }
    
    public bool HasDelayCooldown
    {
        get { return m_DelayCooldownDurationType != null && m_DelayCooldownDurationAmount > 0; }
    }
    
    /// <summary>
    /// Exposes the parsed list as a read-only view, so callers can't add to it through this
    /// property.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<EffectDefinition> Effects
    {
        get { return m_Effects; } 
    }
    
    public System.Collections.Generic.IReadOnlyList<ConditionDefinition> AnyConditions
    {
        get { return m_AnyConditions; } 
    }
    
    public System.Collections.Generic.IReadOnlyList<ConditionDefinition> AllConditions
    {
        get { return m_AllConditions; } 
    }
    
    /// <summary>
    /// Validate logs an error when this is set but the act out type can't zoom in.
    /// </summary>
    public bool IsZoomIn
    {
        get {
            return m_IsZoomIn;
        }
    }
}
}
