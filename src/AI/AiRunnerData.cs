/*
 * Holds an actor GUID for AI nodes and looks up the matching ActorInstance in the actor library on
 * each read, rather than storing the instance.
 */
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.RedNodes;
using Assets.Code.Utils;

namespace Assets.Code.AI
{
    public class AiRunnerData
    {
        private uint m_ActorGuid;

        public AiRunnerData(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public ActorInstance ActorInstance => SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
        public uint ActorGuid => m_ActorGuid;
    }
}
