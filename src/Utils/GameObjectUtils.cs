/*
 * Extension methods for Unity GameObjects, components and UI elements: colour and alpha,
 * parenting, layer and hide-flag propagation, destroying and sorting children, and searches for
 * parents and components. Several of them recurse over or walk the transform hierarchy.
 * Object-level alpha goes through GameObjectColorManager, while SetColor writes to the renderers,
 * images and texts in the subtree itself. Null checks use Unity's overloaded equality, so
 * destroyed objects count as null.
 */
using Assets.Code.Math;
using Code.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Code.Utils
{
    public static class GameObjectUtils
    {
        private const string PREFAB_EDITING_SCENE = "Assets/Scenes/scene_prefabediting.unity";
        public static bool IsGameObjectInPrefabEditingScene(this GameObject gameObject)
        {
            // An object without a valid scene is treated as being in the prefab editing scene.
            if (gameObject.scene.IsValid())
            {
                return gameObject.scene.path == PREFAB_EDITING_SCENE;
            }

            return true;
        }

        /// <summary>
        /// The object-level colour manager and alpha helpers all go through GetOrAddColorManager
        /// instead of touching renderers directly.
        /// </summary>
        public static GameObjectColorManager GetColorManager(this GameObject obj)
        {
            return GameObjectColorManager.GetOrAddColorManager(obj);
        }

        public static void SetAlpha(this GameObject obj, float alpha)
        {
            GameObjectColorManager.GetOrAddColorManager(obj).SetAlpha(alpha);
        }

        public static float GetAlpha(this GameObject obj)
        {
            return GameObjectColorManager.GetOrAddColorManager(obj).GetAlpha();
        }

        public static void SetColor(this GameObject obj, Color color)
        {
            // Inactive children are included. Sprite renderers take the colour directly. Other
            // renderers set it on renderer.material, which in Unity gives that renderer its own
            // material instance instead of changing the shared one.
            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                if (renderer is SpriteRenderer)
                {
                    var spRenderer = (renderer as SpriteRenderer);
                    spRenderer.color = color;
                }
                else
                {
                    renderer.material.color = color;
                }
            }
            // UI Image and TextMeshProUGUI components in the subtree also get the full colour,
            // alpha included.
            Image[] images = obj.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            foreach (var image in images)
            {
                image.color = color;
            }
            var textComponents = obj.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach (var texts in textComponents)
            {
                texts.color = color;
            }

        }

        public static void SetColor(this TextMeshProUGUI textObj, Color color)
        {
            textObj.color = color;
        }

        public static void SetAlpha(this TextMeshProUGUI textObj, float a)
        {
            var temp = textObj.color;
            // The alpha passes through MathUtils.Clamp01Copy. The colour is copied out, edited and
            // assigned back because Color is a struct.
            temp.a = MathUtils.Clamp01Copy(a);
            textObj.color = temp;
        }

        public static float GetAlpha(this TextMeshProUGUI textObj)
        {
            return textObj.color.a;
        }

        public static void SetAlpha(this UnityEngine.UI.Button button, float a)
        {
            // Only the button's target graphic changes; other graphics under the button keep their
            // alpha.
            var temp = button.targetGraphic.color;
            temp.a = MathUtils.Clamp01Copy(a);
            button.targetGraphic.color = temp;
        }

        public static float GetAlpha(this UnityEngine.UI.Button button)
        {
            return button.targetGraphic.color.a;
        }

        public static Color GetColor(this TextMeshProUGUI textObj)
        {
            return textObj.color;
        }

        public static void SetAlpha(this UnityEngine.UI.Image img, float alpha)
        {
            var tempColor = img.color;
            // Unlike the text and button overloads, this writes the alpha as given, without
            // clamping.
            tempColor.a = alpha;
            img.color = tempColor;
        }

        public static void SetParent(this GameObject child, GameObject parent)
        {
            // Forwards to the Transform overload without a flag, so the child's local transform is
            // reset.
            child.SetParent(parent.transform);
        }

        public static void SetParent(this GameObject child, GameObject parent, bool preserveWorldPosition)
        {
            child.SetParent(parent.transform, preserveWorldPosition);
        }

        /// <summary>
        /// Without a flag, world position is not preserved, which triggers the local reset below.
        /// </summary>
        public static void SetParent(this GameObject child, Transform parentTransform)
        {
            child.SetParent(parentTransform, false);
        }

        public static void SetParent(this GameObject child, Transform parentTransform, bool preserveWorldPosition)
        {
            if (preserveWorldPosition)
            {
                child.transform.SetParent(parentTransform, true);
            }
            else
            {
                // After reparenting, local position, rotation and scale are reset. A child that
                // was at world (3,0,0) ends up on the parent's pivot, with the parent's axes and
                // scale.
                child.transform.SetParent(parentTransform, false);
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
            }
        }

        public static void SetParentToRoot(this GameObject child, bool preserveWorldPosition = false)
        {
            if (preserveWorldPosition)
            {
                child.transform.SetParent(null, true);
            }
            else
            {
                // The same reset with no parent: the object ends at the world origin with identity
                // rotation and unit scale.
                child.transform.SetParent(null, false);
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Sets the layer on the object and on every descendant, inactive ones included.
        /// </summary>
        public static void SetChildLayers(this GameObject parent, int layer)
        {
            //do recursion to get all layers
            parent.layer = layer;
            for (int i = parent.transform.childCount - 1; i > -1; --i)
            {
                SetChildLayers(parent.transform.GetChild(i).gameObject, layer);
            }
        }

        public static bool GetHasChildren(this GameObject parent)
        {
            return parent.transform.childCount > 0;
        }

        public static void DestroyAllChildren(this GameObject parent, bool updateChildCountImmediately = true)
        {
            int count = parent.transform.childCount;
            // Object.Destroy is deferred to the end of the frame, so the children stay in place
            // and the indices remain valid throughout the loop.
            for (int i = 0; i < count; ++i)
            {
                UnityEngine.Object.Destroy(parent.transform.GetChild(i).gameObject);
            }
            if (updateChildCountImmediately)
            {
                // DetachChildren makes childCount zero right away instead of after the deferred
                // destruction, so code running later in this frame sees no children.
                parent.transform.DetachChildren();
            }
        }

        /// <summary>
        /// Returns the root of the hierarchy, or the object itself when it has no parent.
        /// </summary>
        public static GameObject GetTopParent(this GameObject child)
        {
            GameObject shiftParent;
            GameObject activeParent = child;
            do
            {
                shiftParent = activeParent;
                activeParent = shiftParent.GetParent();
            } while (activeParent != null);
            return shiftParent;
        }

        public static GameObject GetParent(this GameObject child)
        {
            GameObject retval = null;
            Transform parentTransform = child.transform.parent;
            if (parentTransform != null)
            {
                retval = parentTransform.gameObject;
            }
            return retval;
        }

        public static void SetChildrenActive(this GameObject parent, bool isActive)
        {
            int count = parent.transform.childCount;
            for (int i = 0; i < count; ++i)
            {
                parent.transform.GetChild(i).gameObject.SetActive(isActive);
            }
        }

        public static GameObject GetHierarchyParent(this GameObject child, int hierarchyDepth)
        {
            GameObject retval = child;
            // The loop runs hierarchyDepth + 1 times, so depth 0 gives the parent and depth 1 the
            // grandparent. It stops early if the root is reached, and a negative depth returns the
            // object itself.
            for (int i = hierarchyDepth; i >= 0; --i)
            {
                GameObject parent = retval.GetParent();
                if (parent != null)
                {
                    retval = parent;
                }
                else
                {
                    break;
                }
            }

            return retval;
        }

        public static T AddOrGetComponent<T>(this GameObject go)
             where T : Component
        {
            T comp = go.GetComponent<T>();
            if (comp == null)
            {
                comp = go.AddComponent<T>();
            }
            return comp;
        }

        /// <summary>
        /// Checks the object itself first, then climbs one parent at a time, and returns null when
        /// no object up to the root has the component.
        /// </summary>
        public static ComponentType GetFirstComponentInParentHierarchy<ComponentType>(this GameObject gameObject)
            where ComponentType : Component
        {
            ComponentType component = gameObject.GetComponent<ComponentType>();
            if (component != null)
                return component;

            GameObject parentObject = gameObject.GetParent();
            if (parentObject != null)
                return parentObject.GetFirstComponentInParentHierarchy<ComponentType>();

            return null;
        }

        public static ComponentType GetComponentIfEnabled<ComponentType>(this Component sourceComponent)
            where ComponentType : MonoBehaviour
        {
            ComponentType foundComponent = null;
            foundComponent = sourceComponent.GetComponent<ComponentType>();
            // A component that exists but is disabled is reported as null.
            if (foundComponent != null && foundComponent.enabled == false)
                foundComponent = null;

            return foundComponent;
        }

        public static List<ComponentType> GetTopMostComponentsInChildren<ComponentType>(this GameObject gameObject, bool includeInactive = false)
            where ComponentType : Component
        {
            List<ComponentType> retval = new List<ComponentType>();
            GetTopMostComponentsInChildren_Recursive<ComponentType>(gameObject.transform, retval, includeInactive);
            return retval;
        }

        /// <summary>
        /// Depth-first search that stops at each match: once a transform has the component, its
        /// descendants are not searched. For example, if A contains B and both have the component,
        /// only A is returned. Inactive objects and their subtrees are skipped unless
        /// includeInactive is set. The returned bool tells whether the subtree produced a result;
        /// the public wrapper ignores it.
        /// </summary>
        private static bool GetTopMostComponentsInChildren_Recursive<ComponentType>(Transform current, List<ComponentType> results, bool includeInactive = false)
            where ComponentType : Component
        {
            if (!includeInactive && !current.gameObject.activeInHierarchy)
                return false;

            ComponentType foundComponent = current.GetComponent<ComponentType>();
            if (foundComponent != null)
            {
                results.Add(foundComponent);
                return true;
            }

            bool foundAny = false;
            for (int i = 0; i < current.childCount; i++)
            {
                if (GetTopMostComponentsInChildren_Recursive<ComponentType>(current.GetChild(i), results, includeInactive))
                {
                    foundAny = true;
                }
            }

            return foundAny;
        }

        public static void SortChildrenAlphabetically(this GameObject go)
        {
            Transform[] children = new Transform[go.transform.childCount];
            for (int i = 0; i < children.Length; ++i)
            {
                children[i] = go.transform.GetChild(i);
            }

            // string.CompareTo uses the current culture's rules, so the resulting order can depend
            // on locale.
            Array.Sort(children, (Transform a, Transform b) =>
            {
                return a.name.CompareTo(b.name);
            });

            // Apply sorted order
            for (int i = 0; i < children.Length; ++i)
            {
                // Setting sibling indices in ascending order works because each child is moved to
                // position i after all earlier children are already in place.
                children[i].SetSiblingIndex(i);
            }
        }

        public static void SortChildren<T>(this GameObject go, Comparison<T> comparison)
            where T : Component
        {
            // Every direct child is expected to have a T, because the sorted components are used
            // to move their transforms.
            T[] children = new T[go.transform.childCount];
            for (int i = 0; i < children.Length; ++i)
            {
                children[i] = go.transform.GetChild(i).GetComponent<T>();
            }

            Array.Sort(children, comparison);

            // Apply sorted order
            for (int i = 0; i < children.Length; ++i)
            {
                children[i].transform.SetSiblingIndex(i);
            }
        }

        public static ComponentT GetComponentAtPathAndIndex<ComponentT>(
            this GameObject target,
            string transformPath,
            int componentIndex)
            where ComponentT : UnityEngine.Component
        {
            ComponentT retval = null;

            // The path is resolved from the root of the target's hierarchy, not from the target
            // itself. A missing path, or an index outside the components of that type, gives null.
            Transform componentTransform = target.transform.root.Find(transformPath);
            if (componentTransform != null)
            {
                Component[] componentArray = componentTransform.GetComponents(typeof(ComponentT));
                if ((componentIndex >= 0) && (componentIndex < componentArray.Length))
                {
                    retval = componentArray[componentIndex] as ComponentT;
                }
            }

            return retval;
        }

        public static void SetHideFlagsRecursively(this GameObject root, HideFlags flags)
        {
            root.hideFlags = flags;
            // Covers the whole subtree, inactive children included.
            foreach (Transform child in root.transform)
            {
                SetHideFlagsRecursively(child.gameObject, flags);
            }
        }

        /// <summary>
        /// Checks only the root objects of loaded scenes, in scene order and then root order, so a
        /// component on a child object is not found. Returns null when nothing matches.
        /// </summary>
        public static T FindRootObjectOfType<T>() where T : MonoBehaviour
        {
            T root = null;
            for (int sceneIndex = 0; sceneIndex < SceneManager.sceneCount; ++sceneIndex)
            {
                Scene scene = SceneManager.GetSceneAt(sceneIndex);
                if (scene.isLoaded)
                {
                    var allGameObjects = scene.GetRootGameObjects();
                    for (int i = 0; i < allGameObjects.Length; ++i)
                    {
                        var go = allGameObjects[i];
                        if ((root = go.GetComponent<T>()) != null)
                            return root;
                    }
                }
            }

            return root;
        }
        public static void UnityObjectDestroy(this GameObject unityObject)
        {
            if (unityObject != null)
            {
                // Object.Destroy is not allowed outside play mode, so the editor path destroys
                // immediately. In play mode, destruction is deferred to the end of the frame.
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(unityObject);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(unityObject);
                }
            }
        }

        /// <summary>
        /// True if any entry is null or destroyed; an empty list gives false.
        /// </summary>
        public static bool CheckDestroyedGObjs(this List<GameObject> objs)
        {
            foreach (var obj in objs)
            {
                if (obj == null) return true;
            }
            return false;
        }

        public static bool GetDestroyedGObjs(this List<GameObject> objs, List<GameObject> outDestroyedObjs)
        {
            bool anyIsDestroyed = false;
            foreach (var obj in objs)
            {
                if (obj == null)
                {
                    anyIsDestroyed = true;
                    // The destroyed references are appended to the output list, which is not
                    // cleared first. The return value says whether any were found.
                    outDestroyedObjs.Add(obj);
                }
            }
            return anyIsDestroyed;
        }

        /// <summary>
        /// Each Try wrapper stores the lookup result in the out parameter and returns whether it is
        /// non-null, so the out value is null whenever false is returned.
        /// </summary>
        public static bool TryGetComponentInParent<T>(this Component obj, out T component) where T : UnityEngine.Object
        {
            component = obj.GetComponentInParent<T>();
            return (component != null);
        }

        public static bool TryGetComponentInChildren<T>(this Component obj, out T component, bool includeInactive = false) where T : UnityEngine.Object
        {
            component = obj.GetComponentInChildren<T>(includeInactive);
            return (component != null);
        }

        public static bool TryGetComponentInChildren<T>(this GameObject obj, out T component, bool includeInactive = false) where T : UnityEngine.Object
        {
            component = obj.GetComponentInChildren<T>(includeInactive);
            return (component != null);
        }

        public static bool TryGetComponentInParent<T>(this GameObject obj, out T component) where T : UnityEngine.Object
        {
            component = obj.GetComponentInParent<T>();
            return (component != null);
        }
    }
}
