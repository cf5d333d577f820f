using UnityEngine;

namespace Assets.Code.CommonLogic.Presentation
{
    // Shouldn't be in common logic, but this is a dependency of CombatActorBhv, and can't define circular assembly references

    public interface IFollowTarget
    {
        /// <summary>
        /// Lives here because CombatActorBhv depends on it and assemblies cannot reference each
        /// other circularly.
        /// </summary>
        Transform Target { get; set; }
        Vector3 AdditionalWorldOffset { get; set; }
        Vector2 AdditionalScreenOffset { get; set; }
        /// <summary>
        /// Lower-case so a MonoBehaviour's own enabled property satisfies it.
        /// </summary>
        bool enabled { get; set; }
    }
}
