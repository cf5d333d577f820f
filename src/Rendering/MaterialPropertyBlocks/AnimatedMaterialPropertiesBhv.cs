/*
 * Keeps a list of actors and adds each of its overrides to every material property block those
 * actors have. Each override is added with this behaviour's priority and weight, and with itself
 * as the source. It applies on AddTarget and again in every LateUpdate, so animated weight and
 * override values reach the blocks. ClearTargets, which also runs on disable, removes its
 * overrides by source and forgets the actors.
 */
namespace Assets.Code.Rendering.MaterialPropertyBlocks
{
    using System.Collections.Generic;
    using UnityEngine;
    using Assets.Code.Actor;
    using Assets.Code.Combat.Presentation.Queries;

    /// <summary>
    /// Applies its property overrides to the material property blocks of its target actors. The
    /// weight and override values can be animated; they are pushed to the targets every frame.
    /// </summary>
    public class AnimatedMaterialPropertiesBhv : MonoBehaviour
    {
        [SerializeField]
        private List<MaterialPropertyOverride> m_PropertyOverrides = new List<MaterialPropertyOverride>();

        [SerializeField]
        private uint m_Priority = 4;

        [SerializeField, Range(0.0f, 1.0f)]
        private float m_Weight = 1.0f;

        private readonly List<ActorBhv> m_Targets = new List<ActorBhv>();

        public void AddTarget(uint actorGuid)
        {
            // The actor comes from a guid query; a null result is ignored by the other overload.
            AddTarget(QueryGetActorBhv.Trigger(actorGuid).actorBhv);
        }

        public void AddTarget(ActorBhv actorBhv)
        {
            // An actor already listed is not added or applied twice.
            if (actorBhv != null && !m_Targets.Contains(actorBhv))
            {
                m_Targets.Add(actorBhv);
                Apply(actorBhv);
            }
        }

        public void ClearTargets()
        {
            foreach (ActorBhv actorBhv in m_Targets)
            {
                // Targets that compare equal to null are skipped, and their blocks are not
                // touched.
                if (actorBhv == null)
                {
                    continue;
                }
                foreach (MaterialPropertyBhv materialPropertyBhv in actorBhv.MaterialPropertyBlocks)
                {
                    foreach (MaterialPropertyOverride propertyOverride in m_PropertyOverrides)
                    {
                        materialPropertyBhv.RemoveOverride(propertyOverride, this);
                    }
                }
            }
            m_Targets.Clear();
        }

        private void Apply(ActorBhv actorBhv)
        {
            foreach (MaterialPropertyBhv materialPropertyBhv in actorBhv.MaterialPropertyBlocks)
            {
                foreach (MaterialPropertyOverride propertyOverride in m_PropertyOverrides)
                {
                    materialPropertyBhv.AddOverride(propertyOverride, m_Priority, m_Weight, this);
                }
            }
        }

        private void LateUpdate()
        {
            foreach (ActorBhv actorBhv in m_Targets)
            {
                if (actorBhv != null)
                {
                    Apply(actorBhv);
                }
            }
        }

        private void OnDisable()
        {
            // Disabling clears the target list, so targets must be added again after re-enabling.
            ClearTargets();
        }
    }
}
