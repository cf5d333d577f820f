// Stand-in for Unity.Collections / Unity.Jobs / Unity.Profiling / UnityEngine.Profiling / UnityEngine.Pool: native arrays over managed memory, jobs run at once on the calling thread, markers that only count, pooled collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { None, Temp, Persistent }
    public enum NativeArrayOptions { ClearMemory }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        T[] m_Buffer;
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            if (allocator <= Allocator.None) throw new ArgumentException("Allocator must be Temp or Persistent", nameof(allocator));
            m_Buffer = new T[length];
        }
        T[] Buf => m_Buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated.");
        public bool IsCreated => m_Buffer != null;
        public int Length => m_Buffer?.Length ?? 0; // no elements before it is created or once it is disposed
        public T this[int index] { get => Buf[index]; set => Buf[index] = value; }
        public void Dispose() => m_Buffer = null;
        public T[] ToArray() => (T[])Buf.Clone();
        public void CopyTo(T[] array) => Array.Copy(Buf, array, Buf.Length);
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Buf).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => ReferenceEquals(m_Buffer, other.m_Buffer);
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => m_Buffer?.GetHashCode() ?? 0;
    }
}

namespace Unity.Jobs
{
    public interface IJobParallelFor { void Execute(int index); }

    // Jobs run to completion when scheduled, on the calling thread.
    public struct JobHandle : IEquatable<JobHandle>
    {
        public bool IsCompleted => true;
        public void Complete() { }
        /// <summary>
        /// Every handle equals every other here; Unity compares the job each handle stands for.
        /// </summary>
        public bool Equals(JobHandle other) => true;
        public override bool Equals(object obj) => obj is JobHandle;
        public override int GetHashCode() => 0;
    }
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // innerloopBatchCount and dependsOn are ignored here.
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor { for (int i = 0; i < arrayLength; i++) jobData.Execute(i); }
    }
}

namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        readonly ushort m_CategoryId;
        public ProfilerCategory(ushort id) { m_CategoryId = id; }
        /// <summary>
        /// Any id but 1 is named Render here; Unity has many more categories, each with its own
        /// name.
        /// </summary>
        public string Name => m_CategoryId == 1 ? "Scripts" : "Render";
        public override string ToString() => Name;
        public static ProfilerCategory Render => new ProfilerCategory(0);
        public static ProfilerCategory Scripts => new ProfilerCategory(1);
    }
    // A named marker; Begin/End and Auto scopes are accepted and measure nothing (there is no profiler attached).
    public readonly struct ProfilerMarker
    {
        readonly string m_Name;
        /// <summary>
        /// The category is dropped here; Unity files the marker under it.
        /// </summary>
        public ProfilerMarker(ProfilerCategory category, string name) { m_Name = name; }
    }
}

namespace UnityEngine.Profiling
{
    // src only names this namespace in using directives; the type keeps the namespace in existence.
    public sealed class Profiler { }
}

namespace UnityEngine.Pool
{
    public struct PooledObject<T> : IDisposable where T : class
    {
        readonly T m_ToReturn;
        readonly Action<T> m_Release;
        internal PooledObject(T value, Action<T> release) { m_ToReturn = value; m_Release = release; }
        void IDisposable.Dispose() => m_Release(m_ToReturn);
    }
    // Cleared collections kept for reuse.
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        static readonly Stack<TCollection> s_Pool = new Stack<TCollection>();
        public static TCollection Get() => s_Pool.Count > 0 ? s_Pool.Pop() : new TCollection();
        public static PooledObject<TCollection> Get(out TCollection value) { value = Get(); return new PooledObject<TCollection>(value, Release); }
        public static void Release(TCollection toRelease) { toRelease.Clear(); s_Pool.Push(toRelease); }
    }
}

namespace UnityEngine.Experimental.Audio
{
    // Audio samples of a video track; videos play nothing here, so no sample frames ever become available.
    public class AudioSampleProvider : IDisposable
    {
        public delegate void SampleFramesHandler(AudioSampleProvider provider, uint sampleFrameCount);
        public event SampleFramesHandler sampleFramesAvailable;
        internal AudioSampleProvider(ushort trackIndex, Object owner) { this.trackIndex = trackIndex; this.owner = owner; }
        public uint id => (uint)GetHashCode();
        public ushort trackIndex { get; }
        public Object owner { get; }
        public bool valid => owner;
        /// <summary>
        /// Channel count, sample rate and frame capacity are fixed here; in Unity they come from
        /// the video's audio track.
        /// </summary>
        public ushort channelCount => 2;
        public uint sampleRate => 48000;
        public uint maxSampleFrameCount => 8192;
        public uint freeSampleFrameCountLowThreshold { get; set; }
        public bool enableSampleFramesAvailableEvents { get; set; }
        public uint ConsumeSampleFrames(Unity.Collections.NativeArray<float> sampleFrames) => 0;
        public void Dispose() { }
    }
}

namespace UnityEngine.Experimental.Video
{
    public static class VideoPlayerExtensions
    {
        public static Audio.AudioSampleProvider GetAudioSampleProvider(this UnityEngine.Video.VideoPlayer vp, ushort trackIndex) => new Audio.AudioSampleProvider(trackIndex, vp);
    }
}
