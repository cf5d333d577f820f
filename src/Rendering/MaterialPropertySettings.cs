/*
 * An editor-created asset holding a list of material property overrides, which it adds to, removes
 * from or reweights on MaterialPropertyBhv components. The actor overloads loop over every block
 * of the actor and delegate to the per-block overloads. Each per-block call addresses its entries
 * by a source object plus a secondary id. The id defaults to this asset's instance ID, so add,
 * SetWeight and remove reach the same entries only when they pass the same pair. OnChange fires
 * when the asset is validated in the editor.
 */
using Assets.Code.Actor;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Assets.Code.Rendering
{
    [CreateAssetMenu(fileName = "MaterialPropertySettings", menuName = "Greystone/Material Property Settings")]
    public class MaterialPropertySettings : ScriptableObject
    {
        [SerializeField] private List<MaterialPropertyOverride> m_Values = new List<MaterialPropertyOverride>();

        public LightweightAction<MaterialPropertySettings> OnChange = new LightweightAction<MaterialPropertySettings>();

        public IReadOnlyList<MaterialPropertyOverride> Values => m_Values;

        public void AddTarget
        (
            Actor.ActorBhv actorBhv,
            uint priority,
            UnityEngine.Object sourceObject,
            float blendWeight,
            int secondaryId = -1,
            HashSet<string> filterPropertyNames = null,
            string filter = null
        )
        {
            // Unlike the per-block overload, blendWeight has no default here and is passed through
            // unchanged to every block.
            foreach (var materialProperty in actorBhv.MaterialPropertyBlocks)
                AddTarget(materialProperty, priority, sourceObject, blendWeight, secondaryId, filterPropertyNames, filter);
        }

        public void AddTarget
        (
            MaterialPropertyBhv materialProperty,
            uint priority,
            UnityEngine.Object sourceObject,
            float blendWeight = 1f,
            int secondaryId = -1,
            HashSet<string> filterPropertyNames = null,
            string filter = null
        )
        {
            // A secondaryId of -1 means none was given. For example, AddTarget and RemoveTarget
            // called without one both resolve to GetInstanceID() and so match, but passing 5 to
            // one and omitting it in the other addresses different entries.
            if (secondaryId is -1)
                secondaryId = GetInstanceID();

            foreach (var value in Values)
            {
                // The set lists properties to skip, not to keep: a value whose name is in it is
                // not added. RemoveTarget and SetWeight take no such set and address every value.
                if (filterPropertyNames is not null && filterPropertyNames.Contains(value.PropertyName))
                    continue;

                // Filter is written onto the list entry itself, so each call overwrites what the
                // previous call left, and a null filter clears it.
                value.Filter = filter;
                materialProperty.AddOverride(value, priority, blendWeight, sourceObject, secondaryId);
            }
        }

        public void RemoveTarget(ActorBhv actorBhv, UnityEngine.Object sourceObject, int secondaryId = -1)
        {
            foreach (var materialProperty in actorBhv.MaterialPropertyBlocks)
                RemoveTarget(materialProperty, sourceObject, secondaryId);
        }
        public void RemoveTarget(MaterialPropertyBhv materialProperty, UnityEngine.Object sourceObject, int secondaryId = -1)
        {
            if (secondaryId is -1)
                secondaryId = GetInstanceID();

            foreach (var value in Values)
            {
                materialProperty.RemoveOverride(value, sourceObject, secondaryId);
            }
        }

        public void SetWeight(float weight, ActorBhv actorBhv, UnityEngine.Object sourceObject, int secondaryId = -1)
        {
            foreach (var materialProperty in actorBhv.MaterialPropertyBlocks)
                SetWeight(weight, materialProperty, sourceObject, secondaryId);
        }

        public void SetWeight(float weight, MaterialPropertyBhv materialPropertyBhv, UnityEngine.Object sourceObject, int secondaryId = -1)
        {
            if (secondaryId is -1)
                secondaryId = GetInstanceID();

            foreach (var value in Values)
            {
                materialPropertyBhv.SetOverrideWeight(value, sourceObject, weight, secondaryId);
            }
        }

        /// <summary>
        /// Lets listeners react to inspector edits of the list.
        /// </summary>
        private void OnValidate()
        {
            OnChange.Invoke(this);
        }
    }
}
