// Stand-in for UnityEngine (AnimationModule): animators that keep parameters by name hash and the state played per layer; no poses are computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public bool defaultBool { get; set; }
    }

    // A controller asset: its parameters, and per layer the states it holds (name and length in seconds).
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        internal readonly List<string> m_LayerNames = new List<string> { "Base Layer" };
        internal readonly List<Dictionary<int, float>> m_States = new List<Dictionary<int, float>> { new Dictionary<int, float>() };
    }

    public struct AnimatorClipInfo
    {
        internal float m_Weight;
        public float weight => m_Weight;
    }

    public sealed class AnimationEvent
    {
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public bool loop => m_Loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash => 0;
        public int nameHash => 0;
        public float normalizedTime => 0f;
        public float duration => 0f;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == fullPathHash || h == nameHash; }
    }

    public class Animator : Behaviour
    {
        sealed class LayerState { public int hash, shortHash; public float time; public float weight; }
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly List<LayerState> m_Layers = new List<LayerState>();
        RuntimeAnimatorController m_Controller;
        static readonly List<Animator> s_All = new List<Animator>();
        public Animator() { s_All.Add(this); }

        // Each frame every active animator's states advance by the frame time.
        internal static void TickAll(float dt)
        {
            s_All.RemoveAll(a => a == null);
            foreach (var a in s_All) if (a.isActiveAndEnabled) a.Update(dt);
        }

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isInitialized => m_Controller != null && gameObject != null && gameObject.activeInHierarchy;
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; Rebind(); }
        }
        public int layerCount => m_Controller != null ? m_Controller.m_LayerNames.Count : 0;

        public AnimatorControllerParameter[] parameters => m_Controller != null ? m_Controller.m_Parameters.ToArray() : Array.Empty<AnimatorControllerParameter>();

        // Unity names animator hashes by a CRC-32 of the text.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        AnimatorControllerParameter Param(int id)
        {
            if (m_Controller != null) foreach (var p in m_Controller.m_Parameters) if (p.nameHash == id) return p;
            return null;
        }
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : Param(id)?.defaultFloat ?? 0f;
        /// <summary>
        /// Any id is stored here, even one the controller has no parameter for. Unity instead warns
        /// that the parameter does not exist and keeps nothing.
        /// </summary>
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Triggers.Contains(id) || (m_Bools.TryGetValue(id, out var v) ? v : Param(id)?.defaultBool ?? false);
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// Nothing in this stub consumes a trigger, so it stays set until ResetTrigger or Rebind.
        /// In Unity, a transition that uses the trigger clears it.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            while (m_Layers.Count <= layer) m_Layers.Add(new LayerState { weight = m_Layers.Count == 0 ? 1f : 0f });
            return m_Layers[layer];
        }
        float StateLength(int layer, int hash)
        {
            if (m_Controller != null && layer < m_Controller.m_States.Count && m_Controller.m_States[layer].TryGetValue(hash, out float len)) return len;
            return 1f;
        }
        public bool HasState(int layerIndex, int stateID)
            => m_Controller != null && layerIndex >= 0 && layerIndex < m_Controller.m_States.Count && m_Controller.m_States[layerIndex].ContainsKey(stateID);

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // A negative layer, including the default -1, always plays on layer 0 here. Unity
            // instead plays the state on the first layer that holds it.
            var l = Layer(layer);
            // Asking for the state already playing without a time keeps its progress.
            if (float.IsNegativeInfinity(normalizedTime)) { if (l.hash == stateNameHash) return; normalizedTime = 0f; }
            l.hash = l.shortHash = stateNameHash;
            l.time = normalizedTime * StateLength(Math.Max(layer, 0), stateNameHash);
        }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = 0f)
        {
            var l = Layer(layer);
            l.hash = l.shortHash = stateNameHash; l.time = fixedTime;
        }
        /// <summary>
        /// The transition duration is ignored and the state switches at once, while Unity blends
        /// over fixedTransitionDuration.
        /// </summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => PlayInFixedTime(stateHashName, layer, fixedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = Layer(layerIndex);
            float len = StateLength(layerIndex, l.hash);
            // Both the full-path and short-name hash are the hash passed to Play, and loop is
            // always false. Unity gives a path hash that includes the layer name, and reports the
            // clip's own loop setting.
            return new AnimatorStateInfo { m_FullPath = l.hash, m_Name = l.shortHash, m_Length = len, m_Speed = speed, m_NormalizedTime = len > 0f ? l.time / len : 0f };
        }
        /// <summary>
        /// No transitions ever exist in this stub, so the next state info and transition info are
        /// always default and IsInTransition is always false.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        // Advances every layer's state time by deltaTime scaled by speed.
        public void Update(float deltaTime) { foreach (var l in m_Layers) l.time += deltaTime * speed; }
        public void Rebind() { m_Layers.Clear(); m_Triggers.Clear(); m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); }

        // Inverse kinematics targets are kept; no pose is solved.
        readonly Dictionary<int, Vector3> m_IK = new Dictionary<int, Vector3>();
        readonly Dictionary<int, float> m_IKWeights = new Dictionary<int, float>();
        public void SetLookAtPosition(Vector3 lookAtPosition) => m_IK[100] = lookAtPosition;
        /// <summary>
        /// Only weight is kept. bodyWeight, headWeight, eyesWeight and clampWeight are ignored
        /// here, while Unity applies them to the look-at pose.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) => m_IKWeights[100] = weight;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_IK[(int)goal] = goalPosition;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_IKWeights[(int)goal] = value;
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => m_IK[10 + (int)hint] = hintPosition;
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => m_IKWeights[10 + (int)hint] = value;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller) { }
    }
}

namespace UnityEngine.Animations
{
    // The controller playable handed to state machine behaviours; it holds nothing here.
    public struct AnimatorControllerPlayable
    {
    }
}
