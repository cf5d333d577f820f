using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Path asset that only holds UI data.
    /// </summary>
    [CreateAssetMenu(fileName="ActorPath", menuName="TalbeVik/Resources/ActorPath")]
    public class ResourceActorPath : ScriptableObject
    {
        // Used for displaying path with a seal icon
        [Header("UI")]
        public Sprite m_SealIcon;
    }
}
