/*
 * Copies components and their member values from one GameObject hierarchy to another through
 * reflection, and fills Component-typed fields from components on the same GameObject.
 * CopyComponent, CopyComponents and TraverseAndCopyComponents each pick or add the destination
 * component, then pass it to CopyComponentValues. That method copies fields and writable
 * properties. It sends reference values through CUSTOM_MEMBER_REFERENCE_RESOLVERS, which map
 * references into the source hierarchy onto the matching objects in the destination by transform
 * path and component index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using static Assets.Code.Combat.Signals.BoneRemapping;
using UnityEngine;

namespace Assets.Code.Utils
{
    public static class ComponentUtils
    {
        private const int INVALID_INDEX = -1;
        private const BindingFlags FIELD_BINDINGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Simple helper function to get a string of the transform path and an index relating to the indexth instance of component at the transformPath
        /// </summary>
        /// <param name="relativeFrom"></param>
        /// <param name="transformPath"></param>
        /// <param name="componentIndex"></param>
        /// <returns></returns>
        public static bool GetTransformPathAndIndexOfComponent(this Component relativeFrom, out string transformPath, out int componentIndex)
        {
            Transform transform = relativeFrom.transform;
            transformPath = TransformUtils.GetTransformPath(transform, true, null);
            componentIndex = 0;
            
            // The index counts only the components that GetComponents returns for this component's
            // runtime type. It stays 0 when there is just one, so the lookup runs only for
            // duplicates, and the result is false only when that lookup yields INVALID_INDEX.
            Component[] components = relativeFrom.GetComponents(relativeFrom.GetType());
            if (components.Length > 1)
            {
                componentIndex = components.IndexOf(relativeFrom);
            }

            return componentIndex != INVALID_INDEX;
        }
        
        /// <summary>
        /// Sets each instance field of a Component type to GetComponent of that type on the same
        /// GameObject. A field whose component isn't found keeps its current value, and names in
        /// POPULATE_MEMBER_IGNORE_FIELDS are skipped.
        /// </summary>
        public static void PopulateComponentMembers(this Component instance)
        {
            FieldInfo[] fields = instance.GetType().GetFields(FIELD_BINDINGS);
            foreach (FieldInfo field in fields)
            {
                if (POPULATE_MEMBER_IGNORE_FIELDS.Contains(field.Name))
                {
                    continue;
                }
                
                if (typeof(Component).IsAssignableFrom(field.FieldType))
                {
                    Component foundComponent = instance.GetComponent(field.FieldType);
                    if (foundComponent != null)
                    {
                        field.SetValue(instance, foundComponent);
                    }
                }
            }
        }
        
        /// <summary>
        /// Given a gameObject, copy a component to it, if it exists already then copy the values over
        /// </summary>
        /// <param name="target"></param>
        /// <param name="copyFrom"></param>
        public static void CopyComponent(this GameObject target, Component copyFrom)
        {
            // Matches by position: copyFrom's index among same-type components on its own
            // GameObject picks the target component at that index. For example, if copyFrom is the
            // second AudioSource (index 1) and the target has two, the first is removed from the
            // list and the second is used. If the target has one, the list empties and a single
            // new component is added. If the index lookup fails, nothing is copied.
            if (GetTransformPathAndIndexOfComponent(copyFrom, out var transformPath, out var copyIndex))
            {
                Type copyFromType = copyFrom.GetType();
                List<Component> components = new List<Component>(target.GetComponents(copyFromType));
                if (copyIndex != 0)
                {
                    components.RemoveRange(0, Mathf.Min(copyIndex, components.Count));
                }

                Component component = components.FirstOrDefault();
                if (component == null)
                {
                    component = target.gameObject.AddComponent(copyFromType);
                }

                CopyComponentValues(component, copyFrom);
            }
        }
            
        public static void CopyComponentValues(this Component to, Component from)
        {
            // Nothing is copied onto itself or between components whose exact runtime types
            // differ, because members are read from to's type.
            if (from == to)
            {
                return;
            }

            Type type = to.GetType();
            if (type != from.GetType()) // type mis-match
            {
                return;
            }

            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            
            // Only public fields and fields marked [SerializeField] are copied; other private
            // fields keep the target's values.
            List<FieldInfo> copyableFields = type.GetFields(flags).Where(field => field.IsPublic || field.GetCustomAttributes<SerializeField>().Count() > 0).ToList();

            foreach (FieldInfo fieldInfo in copyableFields)
            {
                if (COPY_COMPONENT_IGNORED_PROPERTIES.Contains(fieldInfo.Name))
                {
                    continue;
                }

                // Value types, strings and any reference without a resolver are assigned as they
                // are, so a plain reference points at the same object on both components.
                object referenceValue = fieldInfo.GetValue(from);
                // Resolvers are looked up by exact runtime type; any other component, such as a
                // MeshRenderer, falls back to the Component resolver.
                if (referenceValue != null && 
                    !referenceValue.GetType().IsValueType && 
                    (CUSTOM_MEMBER_REFERENCE_RESOLVERS.TryGetValue(referenceValue.GetType(), out var customReferenceResolver) ||
                     referenceValue is Component && CUSTOM_MEMBER_REFERENCE_RESOLVERS.TryGetValue(typeof(Component), out customReferenceResolver)))
                {
                    referenceValue = customReferenceResolver(from, referenceValue, to);
                }

                fieldInfo.SetValue(to, referenceValue);
            }

            // Writable properties, public or not, are copied the same way once all fields are
            // done, so a property setter may overwrite a field that was just set.
            List<PropertyInfo> copyableProperties = type.GetProperties(flags).Where(field => field.CanWrite).ToList();
            foreach (PropertyInfo fieldInfo in copyableProperties)
            {
                if( COPY_COMPONENT_IGNORED_PROPERTIES.Contains(fieldInfo.Name) ) { continue; }
                object referenceValue = fieldInfo.GetValue(from);
                if (referenceValue != null && 
                    !referenceValue.GetType().IsValueType && 
                    (CUSTOM_MEMBER_REFERENCE_RESOLVERS.TryGetValue(referenceValue.GetType(), out var customReferenceResolver) ||
                     referenceValue is Component && CUSTOM_MEMBER_REFERENCE_RESOLVERS.TryGetValue(typeof(Component), out customReferenceResolver)))
                {
                    referenceValue = customReferenceResolver(from, referenceValue, to);
                }

                fieldInfo.SetValue(to, referenceValue);
            }

        }

        /// <summary>
        /// Copies at this level first, then recurses into each child whose counterpart toRoot.Find
        /// locates by the path GetTransformPath builds for that child against fromRoot. A child
        /// with no counterpart is skipped together with its whole subtree.
        /// </summary>
        public static void TraverseAndCopyComponents(Transform fromRoot, Transform toRoot)
        {
            CopyComponents(fromRoot, toRoot);
            for (int i = 0; i < fromRoot.childCount; ++i)
            {
                Transform fromChild = fromRoot.GetChild(i);
                Transform toChild = toRoot.Find(TransformUtils.GetTransformPath(fromChild, true, fromRoot));
                if (toChild != null)
                {
                    TraverseAndCopyComponents(fromChild, toChild);
                }
            }
        }

        /// <summary>
        /// Each source component is paired with the first unused destination component of the same
        /// exact type, which then leaves the pool, so duplicates pair in order. For example, two
        /// BoxColliders on each side pair first with first and second with second, and a third
        /// source BoxCollider gets a newly added one. The Transform is paired the same way.
        /// </summary>
        public static void CopyComponents(Transform from, Transform to)
        {
            Component[] fromComponents = from.GetComponents<Component>();
            List<Component> toComponents = new List<Component>(to.GetComponents<Component>());
            for(int ii = 0; ii < fromComponents.Length; ++ii)
            {
                Component fromComponent = fromComponents[ii];
                Type sourceType = fromComponent.GetType();
                Component toComponent = toComponents.FirstOrDefault(c => c.GetType() == sourceType);
                if (toComponent == null)
                {
                    toComponent = to.gameObject.AddComponent(sourceType);
                }
                else
                {
                    toComponents.Remove(toComponent);
                }
                CopyComponentValues(toComponent, fromComponent);
            }
        }
        
        /// <summary>
        /// Takes the source component, the value read from it and the destination component, and
        /// returns the value to assign on the destination.
        /// </summary>
        private delegate object ReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo);

        /// <summary>
        /// Gets the referenced component's path and same-type index, finds that path under the
        /// destination's root transform and takes the component at that index. A missing path, too
        /// few components or a failed index lookup gives null.
        /// </summary>
        private static object ComponentReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            if (((Component)referenceValue).GetTransformPathAndIndexOfComponent(out var relativePath, out int componentIndex))
            {
                // Find equivalent component
                return relativeTo.transform.root.Find(relativePath)?.GetComponents(referenceValue.GetType()).ElementAtOrDefault(componentIndex);
            }

            return null;
        }

        /// <summary>
        /// A reference to the source's own GameObject maps to the destination's GameObject. Any
        /// other object is found by its path under the destination component's own transform rather
        /// than its root.
        /// </summary>
        private static object GameObjectReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            GameObject referenceObject = (GameObject)referenceValue;
            if (referenceObject == relativeFrom.gameObject)
            {
                return relativeTo.gameObject;
            }
            
            // they should be root transforms
            string relativePath = TransformUtils.GetTransformPath(referenceObject.transform, true, referenceObject.transform);
            return relativeTo.transform.Find(relativePath).gameObject;
        }

        /// <summary>
        /// Looked up by path under the destination's root, so a transform with no match becomes
        /// null.
        /// </summary>
        private static object TransformReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            Transform referenceTransform = (Transform) referenceValue;
            string relativePath = TransformUtils.GetTransformPath(referenceTransform, true, referenceTransform);
            return relativeTo.transform.root.Find(relativePath);
        }

        /// <summary>
        /// Builds new BoneRemap entries that keep each m_BonePath and find the bone by name,
        /// ignoring case, through Search on the destination transform. Entries without a match keep
        /// a null m_Remap, and all their paths are reported in one error log.
        /// </summary>
        private static object BoneRemappingReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            BoneRemap[] copyFromArray = (BoneRemap[]) referenceValue;

            StringBuilder missingBones = new StringBuilder();

            int count = copyFromArray.Length;
            BoneRemap[] remap = new BoneRemap[count];
            for (int i = 0; i < count; ++i)
            {
                BoneRemap toBoneRemap = new BoneRemap();
                remap[i] = toBoneRemap;
            
                toBoneRemap.m_BonePath = copyFromArray[i].m_BonePath;
                string boneName = copyFromArray[i].m_Remap.name;
                toBoneRemap.m_Remap = relativeTo.transform.Search((Transform t) => t.name.Equals(boneName, StringComparison.OrdinalIgnoreCase)) as Transform;
                if (toBoneRemap.m_Remap == null)
                {
                    missingBones.AppendLine(toBoneRemap.m_BonePath);
                }
            }

            if (missingBones.Length > 0)
            {
                Debug.LogError($"Missing the following bone remaps\n{missingBones}");
            }
            
            return remap;
        }
        
        /// <summary>
        /// Returns the same array, so the source and the destination share one Material[] instance.
        /// </summary>
        private static object MaterialArrayReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            return referenceValue; // naive copy -- until proper material matching
        }

        /// <summary>
        /// Keeps the array's length and order. Each transform is looked up by path under the
        /// destination's root, and any without a match becomes a null entry.
        /// </summary>
        private static object TransformArrayReferenceResolver(Component relativeFrom, object referenceValue, Component relativeTo)
        {
            Transform[] referenceTransforms = (Transform[]) referenceValue;
            Transform[] resultTransforms = new Transform[referenceTransforms.Length];
            for (int transformIndex = 0; transformIndex < referenceTransforms.Length; transformIndex++)
            {
                var refTran = referenceTransforms[transformIndex];
                string relativePath = TransformUtils.GetTransformPath(refTran, true, null);
                resultTransforms[transformIndex] = relativeTo.transform.root.Find(relativePath);
            }

            return resultTransforms;
        }

        /// <summary>
        /// Matched by member name alone, against both the fields and the properties of every
        /// component type that CopyComponentValues copies.
        /// </summary>
        public static readonly HashSet<string> COPY_COMPONENT_IGNORED_PROPERTIES = new HashSet<string>()
        {
            "name", "parent", "parentInternal", // can't be assigned directly
            
            "material", "materials", "mesh", // Ignoring some relations for now
            
            "rootBone", "bones", // Skinned mesh renderers -- we dont copy this right now
            
            "GetPlaybackTime", "SetPlaybackTime"
        };
        
        /// <summary>
        /// Field names that PopulateComponentMembers leaves untouched.
        /// </summary>
        private static readonly HashSet<string> POPULATE_MEMBER_IGNORE_FIELDS = new HashSet<string>
        {
            "modelOverride",
        };

        /// <summary>
        /// Keys are exact runtime types, and Component is the fallback for any component type
        /// without its own entry. A Transform therefore goes to TransformReferenceResolver, while a
        /// RectTransform falls back to ComponentReferenceResolver.
        /// </summary>
        private static readonly Dictionary<Type, ReferenceResolver> CUSTOM_MEMBER_REFERENCE_RESOLVERS = new Dictionary<Type, ReferenceResolver>()
        {
            { typeof (Component),                          ComponentReferenceResolver },
            { typeof (GameObject),                         GameObjectReferenceResolver },
            { typeof (Transform),                          TransformReferenceResolver },
            { typeof (Transform[]),                        TransformArrayReferenceResolver },
            { typeof (Material[]),                         MaterialArrayReferenceResolver },
            { typeof (BoneRemap[]),                        BoneRemappingReferenceResolver },
        };
    }
}
