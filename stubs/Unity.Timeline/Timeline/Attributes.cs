// Stand-in for Unity.Timeline: the attributes and small interfaces that describe tracks and clips.
using System;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// This stub has only None and Blending. Timeline's ClipCaps is a flags enum that also has
    /// Looping, Extrapolation, ClipIn, SpeedMultiplier and All.
    /// </summary>
    public enum ClipCaps { None, Blending }

    public enum TrackBindingFlags { None, All }

    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }

    public interface ITimeControl
    {
        void SetTime(double time);
        void OnControlTimeStart();
        void OnControlTimeStop();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
        public Color color { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public readonly bool allowAutoCreate;
        public TrackClipTypeAttribute(Type clipClass) : this(clipClass, true) { }
        public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate) { inspectedType = clipClass; this.allowAutoCreate = allowAutoCreate; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public readonly TrackBindingFlags flags;
        public TrackBindingTypeAttribute(Type type) : this(type, TrackBindingFlags.All) { }
        public TrackBindingTypeAttribute(Type type, TrackBindingFlags flags) { this.type = type; this.flags = flags; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NotKeyableAttribute : Attribute { }
}
