/*
 * Drives a required Light during zoom-in skill presentations. Every instance shares one static
 * color, and a static event pushes it to all initialized instances whenever it changes. Range,
 * intensity and on/off come from per-skill light blocks matched by this component's type string.
 * Initialize must run before the other calls, since it caches the Light, switches it off,
 * subscribes to color changes and records the owning combat actor's GUID. OnSkillActivated then
 * lights it when that GUID is the performer or a target and the skill has a block for this type,
 * while animator state entries and loss of timeline control switch it back off.
 */
using System.Linq;
using UnityEngine;
using Assets.Code.Gfx;
using Assets.Code.Utils;
using Assets.Code.Combat;
using System;
using Assets.Code.Combat.Presentation;
using Assets.Code.Actor;

namespace Assets.Code.Rendering
{
    [RequireComponent(typeof(Light))]
    /// <summary>
    /// This commands a light to automatically learn its light color from outside sources as well as turn on and off based on animation states.
    /// </summary>
    public class AttackLightBhv : ToggleActiveStateByAnimatorState, IAnimatorStateChange, ISkillActivated
    {
        [SerializeField]
        private string m_Type;

        public string Type => m_Type;

        /// <summary>
        /// True only when the component is active and the light exists, is enabled and has both
        /// positive intensity and positive range, so a light switched on with zero range still
        /// reports false.
        /// </summary>
        public bool IsEnabled => isActiveAndEnabled && Light && Light.enabled && Light.intensity > 0 && Light.range > 0;

        private static Color lightColor = Color.white;
        public Light Light { get; private set; }
        private uint actorGUID;

        public static Color LightColor
        {
            get => lightColor;
            set
            {
                // The equality check keeps repeated assignments of the same color from
                // re-notifying every subscribed light.
                if (lightColor != value)
                {
                    lightColor = value;
                    onLightColor?.Invoke(lightColor);
                }
            }
        }

        private static event Action<Color> onLightColor = null;

        public override void Initialize(Animator animator)
        {
            if (!Light)
            {
                Light = GetComponent<Light>();
            }

            Light.enabled = false;

            // The static event keeps this instance reachable until OnDestroy removes the handler.
            onLightColor += OnLightColor;
            Light.color = LightColor;

            // When no CombatActorBhv is found in the parents, actorGUID keeps its default value.
            if (GameObjectUtils.TryGetComponentInParent<CombatActorBhv>(gameObject, out var parentComponent))
            {
                actorGUID = parentComponent.GetActorGuid();
            }
        }

        private void OnDestroy()
        {
            onLightColor -= OnLightColor;
        }

        private void OnLightColor(Color newColor)
        {
            Light.color = newColor;
        }

        public void SetLight(bool enable)
        {
            if (Light)
            {
                Light.enabled = enable;
            }
        }

        public override void OnEnterState(AnimatorStateInfo stateInfo, int layerIndex)
        {
            // reset timeline control when changing states
            if (!m_IsTimelineControlled)
            {
                SetLight(false);
            }
        }

        public override void OnTimelineControlChanged(AnimatorStateInfo stateInfo, int layerIndex, bool controlled)
        {
            // Storing the flag lets OnEnterState skip its reset while a timeline owns the light.
            m_IsTimelineControlled = controlled;
            // reset timeline control signals when evalutaing
            if (!controlled)
            {
                SetLight(false);
            }
        }

        public void OnSkillActivated(SkillPresentationData skillPresentation)
        {
            // Skills without zoom-in return here and leave the light in whatever state it already
            // had.
            if (!skillPresentation.SkillResource.ZoomIn)
                return;

            //if we're the zoom target or performer, look for this light type defined in either performer or targets
            if (skillPresentation.SkillResource is ResourceZoomInSkill skill)
            {
                // The performer check runs first, so an actor that is both performer and target
                // uses the performer blocks. It reaches the target branch only if the performer
                // list has no block of this type.
                if (skillPresentation.PerformerGuid == actorGUID
                    && AttackLight.TryGet(skill.m_performerLights, Type, out var lightBlock))
                {
                    // turn on light
                    Light.range = lightBlock.m_Range;
                    Light.intensity = lightBlock.m_Intensity;
                    SetLight(true);
                }
                else if (skillPresentation.TargetActors.ToList().Any(t => t.GetActorGuid() == actorGUID) 
                    && AttackLight.TryGet(skill.m_targetLights, Type, out var targetLightBlock))
                {
                    // turn on light
                    Light.range = targetLightBlock.m_Range;
                    Light.intensity = targetLightBlock.m_Intensity;
                    SetLight(true);
                }
                else
                {
                    // The light goes off for actors that are neither performer nor target, and
                    // when the matching list has no block of this type.
                    SetLight(false);
                }
            }
            else
            {
                SetLight(false);
            }
        }
    }
}
