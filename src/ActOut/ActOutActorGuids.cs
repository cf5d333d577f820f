/*
 * Holds the performer and target actor guids of one act out, optionally swapped at construction,
 * round-trips them through per-field JSON and answers whether a given guid takes either role.
 */
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.ActOut
{
public class ActOutActorGuids : IJsonSerializable
{
    public readonly uint m_PerformerActorGuid;
    public readonly uint m_TargetActorGuid;

    public ActOutActorGuids()
    {
        
    }
    
    public ActOutActorGuids(uint performerActorGuid, uint targetActorGuid, bool swapPerformerAndTarget)
        :this()
    {
        // With swap set, the roles are exchanged: (5, 9, true) gives performer 9 and target 5.
        m_PerformerActorGuid = swapPerformerAndTarget
            ? targetActorGuid
            : performerActorGuid;
        m_TargetActorGuid = swapPerformerAndTarget
            ? performerActorGuid
            : targetActorGuid;
    }
    
    public JToken ToJson()
    {
        return JsonSerializationUtils.PerFieldToJson(this);
    }

    public static ActOutActorGuids FromJson(JToken data)
    {
        return JsonSerializationUtils.PerFieldFromJson<ActOutActorGuids>(data);
    }

    public bool GetContainsActorGuid(uint actorGuid)
    {
        return actorGuid == m_PerformerActorGuid || actorGuid == m_TargetActorGuid;
    }
}
}
