/*
 * Empty EventBase subclass; listeners on it receive every derived event through base-type
 * dispatch.
 */
using UnityEngine;

namespace Assets.Code.Events {
    public abstract class QueryBase : EventBase {
    }
}
