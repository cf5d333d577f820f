/*
 * Skill resource for zoomed-in presentations. It holds riposte and act-out flags, spacing offsets
 * for the performer and both teams, a position override, camera triggers, a timeline, attack light
 * lists, and return and crit sound settings. AttackLight describes one light setting by type; its
 * static Apply turns an actor's child AttackLightBhv lights on with matching range and intensity,
 * or off when no entry matches.
 */
using Assets.Code.Gfx;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using FMODUnity;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Assets.Code.Actor
{
    public class ResourceZoomInSkill : ResourceSkillBase
    {
        [Header("Zoom In Specification")]
        public bool m_IsRiposte;
        public bool m_IsActOut;

        [Header("ANIMATION")]
        [SerializeField]
        private bool m_IsSlideBackward;

        /// <summary>
        /// FormerlySerializedAs lets data saved under m_PerformerOffset load into this field;
        /// m_EnemyOffset below works the same way.
        /// </summary>
        [FormerlySerializedAs("m_PerformerOffset")]
        [SerializeField]
        private Vector2 m_PerformerTeamOffset;

        [FormerlySerializedAs("m_EnemyOffset")]
        [SerializeField]
        private Vector2 m_EnemyTeamOffset;

        [SerializeField, Tooltip("Adjusts spacer size of the performer")]
        private float m_PerformerSizeOffset;

        [SerializeField, Tooltip("Adjust spacer size of targets")]
        private float m_TargetSizeOffset;

        [SerializeField, Tooltip("Offsets the performer from the Zoom In spacer center")]
        private float m_PerformerCenterOffset;

        [SerializeField]
        private string m_HitTriggerOverride = string.Empty;

        /// <summary>
        /// Serialized default is true and is exposed through the ZoomIn override, so a zoom-in
        /// skill asset can still turn zooming off.
        /// </summary>
        [SerializeField]
        private bool m_ZoomIn = true;

        public enum ZoomInPositionOverrideType
        {
            None,
            ForceFront,
            ForceBack
        }

        public ZoomInPositionOverrideType m_ZoomInPositionOverride;

        public bool m_Anticipation = true;

        public List<string> m_CameraZoomInTriggers;

        public TimelineAsset m_TimelineSequence;

        [SerializeField, HideInInspector]
        public AttackLight[] m_performerLights;

        [SerializeField, HideInInspector]
        public AttackLight[] m_targetLights;

        [SerializeField, HideInInspector]
        public bool m_SkillLightDataOpen;

        [Header("Audio")]
        [SerializeField, Tooltip("Actor-specific riposte return SFX during zoom-out; this should match one of the actor's regular skills if they can riposte.")]
        private EventReference m_RiposteReturnSfx;

        [SerializeField, Tooltip("Actor-specific act out return SFX during zoom-out; this should match one of the actor's regular skills if they can act out (this might also be the same as their riposte return).")]
        private EventReference m_ActOutReturnSfx;

        [SerializeField, Tooltip("Intended for special cases with enemy vo_crit SFX that we want to mute, such as with firemouth breath attacks that don't look right when playing vo_crit with them.")]
        private bool m_DisableVoCrit;

        /// <summary>
        /// Starts the trigger list empty, so a freshly built instance never exposes a null list.
        /// </summary>
        public ResourceZoomInSkill() : base() 
        { 
           m_CameraZoomInTriggers = new List<string>();
        }

        public int? GetPerformerRankOverride()
        {
            // ForceFront gives -100 and ForceBack gives 100; None, or any other value, gives null.
            switch(m_ZoomInPositionOverride)
            {
                case ZoomInPositionOverrideType.ForceFront:
                    return -100;
                case ZoomInPositionOverrideType.ForceBack:
                    return 100;
            }
            return null;
        }

        public bool IsSlideBackward => m_IsSlideBackward;

        public Vector2 PerformerTeamOffset => m_PerformerTeamOffset;
        public Vector2 EnemyTeamOffset => m_EnemyTeamOffset;
        public float PerformerSizeOffset => m_PerformerSizeOffset;
        public float TargetSizeOffset => m_TargetSizeOffset;
        public float PerformerCenterOffset => m_PerformerCenterOffset;

        public override bool ZoomIn => m_ZoomIn;
        public override string HitTriggerOverride => m_HitTriggerOverride;
        public EventReference RiposteReturnSfx => m_RiposteReturnSfx;
        public EventReference ActOutReturnSfx => m_ActOutReturnSfx;
        public bool DisableVoCrit => m_DisableVoCrit;
    }

    [System.Serializable]
    public class AttackLight
    {
        public string m_Type;

        public float m_Range = 1f;

        public float m_Intensity = 1f;

        /// <summary>
        /// Touches only the AttackLightBhv components that GetComponentsInChildren returns for the
        /// actor. Each one whose Type matches an entry gets that entry's range and intensity and is
        /// switched on; the rest are switched off. With an entry "key" (range 3, intensity 2) and
        /// lights "key" and "rim", key is set to 3 and 2 and lit while rim is unlit. An empty
        /// collection turns every light off.
        /// </summary>
        public static void Apply( AttackLight[] collection, GameObject actor)
        {
            var attackLights = actor.GetComponentsInChildren<Rendering.AttackLightBhv>();
            foreach(var light in attackLights)
            {
                if(TryGet(collection, light.Type, out AttackLight lightAsset))
                {
                    light.Light.range = lightAsset.m_Range;
                    light.Light.intensity = lightAsset.m_Intensity;
                    light.SetLight(true);
                }
                else
                {
                    light.SetLight(false);
                }
            }
        }

        /// <summary>
        /// Linear search that compares types exactly. With duplicate types the first entry wins,
        /// and no match leaves light null and returns false.
        /// </summary>
        public static bool TryGet(AttackLight[] collection, string type, out AttackLight light)
        {
            light = null;
            foreach(var data in collection)
            {
                if(data.m_Type == type)
                {
                    light = data;
                    break;
                }
            }

            return light != null;
        }

        /// <summary>
        /// Lets an AttackLight reference be tested directly in a condition; it is true when the
        /// reference is not null.
        /// </summary>
        public static implicit operator bool(AttackLight exists) => exists != null;
    }
}
