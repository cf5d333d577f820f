// Stand-in for UnityEngine (ParticleSystemModule): particle systems that keep their module settings, play state and clock, and the particles emitted by Emit; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Vector3 flip { get; set; }
        public Vector3 pivot { get; set; }
        public float lengthScale { get; set; } = 2f;
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_Multiplier, m_ConstantMin, m_ConstantMax;
            AnimationCurve m_CurveMin, m_CurveMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMax = constant; m_ConstantMin = 0f; m_Multiplier = 1f; m_CurveMin = m_CurveMax = null; }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public AnimationCurve curve { get => m_CurveMax; set => m_CurveMax = value; }
            public AnimationCurve curveMin { get => m_CurveMin; set => m_CurveMin = value; }
            public AnimationCurve curveMax { get => m_CurveMax; set => m_CurveMax = value; }

            public float Evaluate(float time, float lerpFactor) => m_Mode switch
            {
                ParticleSystemCurveMode.Constant => m_ConstantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(m_ConstantMin, m_ConstantMax, lerpFactor),
                ParticleSystemCurveMode.Curve => (m_CurveMax?.Evaluate(time) ?? 0f) * m_Multiplier,
                _ => Mathf.Lerp(m_CurveMin?.Evaluate(time) ?? 0f, m_CurveMax?.Evaluate(time) ?? 0f, lerpFactor) * m_Multiplier,
            };
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Color m_ColorMin, m_ColorMax;
            Gradient m_GradientMin, m_GradientMax;
            public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMax = color; m_ColorMin = default; m_GradientMin = m_GradientMax = null; }
            public Color Evaluate(float time, float lerpFactor) => m_Mode switch
            {
                ParticleSystemGradientMode.Color => m_ColorMax,
                ParticleSystemGradientMode.TwoColors => Color.Lerp(m_ColorMin, m_ColorMax, lerpFactor),
                ParticleSystemGradientMode.Gradient => m_GradientMax?.Evaluate(time) ?? Color.white,
                _ => Color.Lerp(m_GradientMin?.Evaluate(time) ?? Color.white, m_GradientMax?.Evaluate(time) ?? Color.white, lerpFactor),
            };
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct EmitParams
        {
            internal bool m_Pos, m_Vel, m_Life, m_Color, m_Size;
            Vector3 m_Position, m_Velocity; float m_Lifetime, m_StartSize; Color32 m_StartColor;
            public Vector3 position { get => m_Position; set { m_Position = value; m_Pos = true; } }
            public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; m_Vel = true; } }
            public float startLifetime { get => m_Lifetime; set { m_Lifetime = value; m_Life = true; } }
            public float startSize { get => m_StartSize; set { m_StartSize = value; m_Size = true; } }
            public Color32 startColor { get => m_StartColor; set { m_StartColor = value; m_Color = true; } }
        }

        // Settings kept by the modules.
        internal float m_Duration = 5f, m_SimSpeed = 1f, m_FlipRotation, m_RateOverDistanceMul = 1f;
        internal bool m_Loop = true, m_PlayOnAwake = true, m_EmissionEnabled = true, m_UnscaledTime;
        internal int m_MaxParticles = 1000;
        internal MinMaxCurve m_StartLifetime = 5f, m_StartSize = 1f, m_RateOverDistance = 0f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal ParticleSystemSimulationSpace m_Space;
        internal Vector3 m_ShapePosition;
        internal readonly List<ParticleSystem> m_SubEmitters = new List<ParticleSystem>();

        public struct MainModule
        {
            internal ParticleSystem s;
            public float duration { get => s.m_Duration; set => s.m_Duration = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public bool playOnAwake { get => s.m_PlayOnAwake; set => s.m_PlayOnAwake = value; }
            public int maxParticles { get => s.m_MaxParticles; set => s.m_MaxParticles = value; }
            public MinMaxGradient startColor { get => s.m_StartColor; set => s.m_StartColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_Space; set => s.m_Space = value; }
            public float flipRotation { get => s.m_FlipRotation; set => s.m_FlipRotation = value; }
        }
        public struct EmissionModule
        {
            internal ParticleSystem s;
            public bool enabled { get => s.m_EmissionEnabled; set => s.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverDistance { get => s.m_RateOverDistance; set => s.m_RateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => s.m_RateOverDistanceMul; set => s.m_RateOverDistanceMul = value; }
        }
        public struct ShapeModule
        {
            internal ParticleSystem s;
            public Vector3 position { get => s.m_ShapePosition; set => s.m_ShapePosition = value; }
        }
        public struct SubEmittersModule
        {
            internal ParticleSystem s;
            public int subEmittersCount => s.m_SubEmitters.Count;
            public ParticleSystem GetSubEmitterSystem(int index) => s.m_SubEmitters[index];
        }

        public MainModule main => new MainModule { s = this };
        public EmissionModule emission => new EmissionModule { s = this };
        public ShapeModule shape => new ShapeModule { s = this };
        public SubEmittersModule subEmitters => new SubEmittersModule { s = this };

        /// <summary>
        /// Stored but never read: the generator is reseeded only when randomSeed is set, not on
        /// each Play. Unity with an automatic seed picks a new one every time the system plays.
        /// </summary>
        public bool useAutoRandomSeed { get; set; } = true;
        uint m_Seed;
        public uint randomSeed { get => m_Seed; set { m_Seed = value; m_Rng = new System.Random((int)value); } }
        System.Random m_Rng = new System.Random();

        // Play state and the system's own clock, brought up to date from the game clock when read.
        bool m_Playing, m_Paused, m_Emitting;
        float m_Time, m_LastClock;
        readonly List<Particle> m_Particles = new List<Particle>();

        static readonly List<ParticleSystem> s_All = new List<ParticleSystem>();
        public ParticleSystem() { s_All.Add(this); }
        bool m_WasActive, m_Touched;
        // Once per frame: a system whose object became active plays by itself (playOnAwake) unless code already started or stopped it.
        internal static void TickAll()
        {
            s_All.RemoveAll(p => p == null);
            foreach (var ps in s_All.ToArray())
            {
                bool active = ps.gameObject != null && ps.gameObject.activeInHierarchy;
                if (active && !ps.m_WasActive && ps.m_PlayOnAwake && !ps.m_Touched) ps.Play(false);
                if (!active) ps.m_Touched = false;
                ps.m_WasActive = active;
            }
        }

        float Clock => m_UnscaledTime ? Time.unscaledTime : Time.time;
        void Sync()
        {
            float now = Clock;
            float dt = (now - m_LastClock) * m_SimSpeed;
            m_LastClock = now;
            if (!m_Paused && dt > 0f && (m_Playing || m_Particles.Count > 0)) Advance(dt);
        }
        void Advance(float dt)
        {
            // Only ages particles and moves them by their own velocity. Nothing here emits over
            // time or distance, applies gravity or runs other modules, so unlike Unity a playing
            // system gains particles only from Emit.
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                var p = m_Particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i); else m_Particles[i] = p;
            }
            if (!m_Playing) return;
            m_Time += dt;
            if (m_Time >= m_Duration)
            {
                if (m_Loop && m_Duration > 0f) m_Time %= m_Duration;
                else { m_Time = m_Duration; m_Emitting = false; if (m_Particles.Count == 0) m_Playing = false; }
            }
        }

        public float time { get { Sync(); return m_Time; } set { Sync(); m_Time = Math.Max(0f, value); } }
        public bool isPlaying { get { Sync(); return m_Playing && !m_Paused; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren || gameObject == null) { yield return this; yield break; }
            foreach (var ps in gameObject.GetComponentsInChildren<ParticleSystem>(true)) yield return ps;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Sync();
                ps.m_Touched = true;
                if (!ps.m_Playing) ps.m_Time = 0f;
                ps.m_Playing = ps.m_Emitting = true; ps.m_Paused = false;
            }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Sync();
                ps.m_Touched = true;
                ps.m_Playing = ps.m_Emitting = ps.m_Paused = false;
                ps.m_Time = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_Particles.Clear();
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var ps in Systems(withChildren)) { ps.Sync(); ps.m_Paused = true; } }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.m_Particles.Clear(); }

        // Runs the clock forward by t seconds (from the start when restart), then leaves the system paused.
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var ps in Systems(withChildren))
            {
                ps.Sync();
                ps.m_Touched = true;
                if (restart) { ps.m_Particles.Clear(); ps.m_Time = 0f; }
                ps.m_Playing = ps.m_Emitting = true;
                ps.m_Paused = false;
                // fixedTimeStep is not read, and the time is run forward in a single Advance.
                // Unity with fixedTimeStep steps the simulation in fixed intervals.
                if (t > 0f) ps.Advance(t * ps.m_SimSpeed);
                ps.m_Paused = true;
            }
        }

        public void Emit(EmitParams emitParams, int count)
        {
            Sync();
            float nt = m_Duration > 0f ? m_Time / m_Duration : 0f;
            Vector3 origin = m_Space == ParticleSystemSimulationSpace.World && transform != null ? transform.TransformPoint(m_ShapePosition) : m_ShapePosition;
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                float r = (float)m_Rng.NextDouble();
                float life = emitParams.m_Life ? emitParams.startLifetime : m_StartLifetime.Evaluate(nt, r);
                // Without overrides, a particle starts at the shape module's position with zero
                // velocity, and its lifetime, size and colour come from the main settings. Unity
                // spreads particles over the emitter shape and gives them the start speed along
                // it.
                m_Particles.Add(new Particle
                {
                    position = emitParams.m_Pos ? emitParams.position : origin,
                    velocity = emitParams.m_Vel ? emitParams.velocity : Vector3.zero,
                    startLifetime = life, remainingLifetime = life,
                    startSize = emitParams.m_Size ? emitParams.startSize : m_StartSize.Evaluate(nt, r),
                    startColor = emitParams.m_Color ? emitParams.startColor : (Color32)m_StartColor.Evaluate(nt, r),
                    randomSeed = (uint)m_Rng.Next(),
                });
            }
        }
        public int GetParticles(Particle[] particles)
        {
            Sync();
            int n = Math.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }
    }
}
