// Stand-in for UnityEngine.DirectorModule: assets that create playables, their output bindings and exposed references.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IPlayableAsset
    {
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        double duration { get; }
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => PlayableBinding.DefaultDuration;
        public virtual IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;
        internal PlayableBinding(string name, Object source, Type targetType) { streamName = name; sourceObject = source; outputTargetType = targetType; }
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public Type outputTargetType { get; }
    }

    internal static class ScriptPlayableBinding
    {
        /// <summary>
        /// ScriptPlayableBinding is public in Unity; here it is internal, and Create only stores
        /// the name, source object and target type in a PlayableBinding.
        /// </summary>
        public static PlayableBinding Create(string name, Object key, Type type) => new PlayableBinding(name, key, type);
    }

    public interface IPropertyCollector
    {
        void AddFromName<T>(GameObject obj, string name) where T : Component;
        void AddFromComponent(GameObject obj, Component component);
    }

    public interface IPropertyPreview { void GatherProperties(PlayableDirector director, IPropertyCollector driver); }
}

namespace UnityEngine
{
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var v = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }
}
