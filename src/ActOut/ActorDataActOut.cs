/*
 * Holds the list of source act outs an actor data entry grants, parsed from CSV or copied from
 * another entry for a specific target actor. The CSV constructor handles only the act_outs key.
 * AddInternal merges another entry's list into this one, and SetSource stamps the same source type
 * and id on the container and on every listed act out.
 */
using Assets.Code.Data;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.ActOut
{
public class ActorDataActOut : DataContainer, ISourceSetable
{
    public readonly uint m_TargetActorGuid;
    private System.Collections.Generic.List<SourceDefinition<ActOutDefinition>> m_SourceActOuts;
    
    public ActorDataActOut() : base(SourceType.ACT_OUT)
    {
        m_SourceActOuts = new System.Collections.Generic.List
            <SourceDefinition<ActOutDefinition>>();
    }
    
    public ActorDataActOut(string parseId, string csvText) : this()
    {
        CsvUtils.ParseText(csvText, parseId, this, true,
            (string key, string[] cells) =>
            {
                bool success = false;
                switch(key)
                {
                    case "act_outs":
                        success = ActOutParse.ParseTextIntoSourceActOuts(
                            cells, GetType(), parseId, m_SourceActOuts);
                        break;
                }
                return success;
            });
    }
    
    /// <summary>
    /// Copies the id, source type and list entries of the given entry and binds the copy to
    /// targetActorGuid; the other constructors leave that guid 0.
    /// </summary>
    public ActorDataActOut(uint targetActorGuid, 
        ActorDataActOut actorDataActout) : this()
    {
        m_TargetActorGuid = targetActorGuid;
        m_Id = actorDataActout.m_Id;
        m_SourceActOuts.AddRange(actorDataActout.m_SourceActOuts);
        SetSourceType(actorDataActout.SourceType);
    }
    
    protected override void AddInternal(IAddable addable)
    {
        // The cast throws InvalidCastException if the added item isn't an ActorDataActOut.
        ActorDataActOut addeActorDataActOut = (ActorDataActOut)addable;
        m_SourceActOuts.AddRange(addeActorDataActOut.m_SourceActOuts);
    }
    
    protected override void InitInternal() {}

    protected override bool ValidateInternal()
    {
        return true;
    }
    
    public void SetSource(SourceType sourceType, string sourceId)
    {
        SetSourceType(sourceType);            
        foreach (SourceDefinition<ActOutDefinition> sourceActOut in m_SourceActOuts)
        {
            sourceActOut.SetSource(sourceType, sourceId);
        }
    }
    
    public System.Collections.Generic.IReadOnlyList
        <SourceDefinition<ActOutDefinition>> SourceActOuts
    {
        get { return m_SourceActOuts; } 
    }
}

}
