/*
 * Pop-graphic event that adds an addressable sprite reference to the actor GUID and bone path kept
 * by the base class. It is raised through EventManager.
 */
using Assets.Code.Events;
using UnityEngine.AddressableAssets;

namespace Assets.Code.UI.Events
{
    public class EventPopIcon : EventPopGraphicBase
    {
        public AssetReferenceSprite m_ReferenceSprite { get; private set; }

        private EventPopIcon(uint actorGuid, string bonePath, AssetReferenceSprite referenceSprite) : base(actorGuid,
            bonePath)
        {
            m_ReferenceSprite = referenceSprite;
        }

        public static void Trigger(uint actorGuid, string bonePath, AssetReferenceSprite referenceSprite)
        {
            EventManager.TriggerEvent(new EventPopIcon(actorGuid, bonePath, referenceSprite));
        }
    }
}
