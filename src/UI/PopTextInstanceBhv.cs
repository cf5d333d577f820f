/*
 * Drives one pooled floating text. On spawn it resets and replays its timeline, then returns
 * itself to the pool once the timeline's duration has passed. It is placed on an actor's
 * transform, on a given transform, or at a fixed position, and its data context is filled with a
 * localization id and an optional number, string and sprite. Positioning goes through a follow
 * component that is added on demand and chosen by world space or UI space. The active virtual
 * camera's offset component supplies the offsets and scale, and unless m_FollowHead is set,
 * following stops a quarter second after placement.
 */
using System;
using Assets.Code.Actor.Queries;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.CommonLogic.Presentation;
using Assets.Code.Data;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using Assets.Code.Game;
using Assets.Code.Utils;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(PlayableDirector), typeof(DataContextBhv))]
    public class PopTextInstanceBhv : MonoBehaviour, IPoolableEvents<GameObject>
    {
        /// <summary>
        /// Keys under which SetData writes values into the data context.
        /// </summary>
        protected const string DATA_CONTEXT_KEY_VALUE = "pop_text_value";
        protected const string DATA_CONTEXT_KEY_NUMERIC_VALUE = "pop_text_numeric_value";
        protected const string DATA_CONTEXT_KEY_ICON = "pop_text_icon";
        protected const string DATA_CONTEXT_KEY_STRING_VALUE = "pop_text_string_value";

        [SerializeField, Tooltip("Bonepath to use instead of the default")]
        private string m_OverrideBonePath;
        [SerializeField, Tooltip("Should this Pop Text Continue to follow the head?")]
        private bool m_FollowHead;
        
        public event Action<PopTextInstanceBhv> OnComplete;
        
        /// <summary>
        /// Holds the pool recycler from the latest OnSpawned call. SetTarget and the completion
        /// timer use it to return the object, so OnSpawned must run before SetTarget.
        /// </summary>
        private IRecycler<GameObject> m_Recycler;
        private PlayableDirector m_PlayableDirector;
        private IFollowTarget m_FollowTarget;
        private DataContextBhv m_DataContextBhv;
        private PoolTagBhv m_PoolTagBhv;
        private EffectDisplayType m_effectDisplayType;
        
        public void OnSpawned(IRecycler<GameObject> poolRecycler)
        {
            if (m_PlayableDirector == null)
            {
                m_PlayableDirector = GetComponent<PlayableDirector>();
            }

            // Rewinds and stops the director so a reused instance restarts its timeline from the
            // beginning.
            m_PlayableDirector.time = 0;
            m_PlayableDirector.Stop();

            // All child canvas groups are made transparent before playback starts on the next
            // frame.
            var canvasGroups = GetComponentsInChildren<CanvasGroup>();

            foreach (var canvasGroup in canvasGroups)
                canvasGroup.alpha = 0f;
            
            StartCoroutine(CoroutineUtil.WaitAFrame(() =>
            {
                m_PlayableDirector.Play();
            }));
            
            // The timer length is read from the director's duration at spawn time. When the timer
            // fires, listeners are notified and the object goes back to the pool.
            StartCoroutine(CoroutineUtil.WaitForSeconds((float)m_PlayableDirector.duration, () =>
            {
                OnComplete?.Invoke(this);
                m_Recycler.Recycle(gameObject);
            }));

            // The callbacks above read this field only when they fire in a later frame, so it is
            // already set by then.
            m_Recycler = poolRecycler;
        }

        public bool SetTarget(uint actorGuid, string bonePath = null)
        {
            // A serialized override bone path replaces any path the caller passed in.
            if (!string.IsNullOrEmpty(m_OverrideBonePath))
            {
                bonePath = m_OverrideBonePath;
            }
            
            var queryResult = QueryActorTransform.Trigger(actorGuid, bonePath);
            var target = queryResult.Transform;
            
            // If the actor's transform can't be found, pending timers are stopped, the instance
            // completes and recycles at once, and the method returns false.
            if (target == null)
            {
                Debug.LogError($"Can't find actor GUID {actorGuid} for \"{name}\".", gameObject);
                StopAllCoroutines();
                OnComplete?.Invoke(this);
                m_Recycler.Recycle(gameObject);
                return false;
            }
            
            AddFollowTarget();
            m_FollowTarget.enabled = true;
            m_FollowTarget.Target = target;
            
            RefreshCameraOffset();
            
            // Without m_FollowHead, the text tracks the target for a quarter second and then stays
            // where it ended up.
            if (!m_FollowHead)
            {
                StartCoroutine(CoroutineUtil.WaitForSeconds(.25f, () =>
                {
                    m_FollowTarget.enabled = false;
                }));
            }

            return true;
        }

        public bool SetPosition(Transform target)
        {
            AddFollowTarget();
            m_FollowTarget.enabled = true;
            m_FollowTarget.Target = target;
            
            RefreshCameraOffset();

            if (!m_FollowHead)
            {
                StartCoroutine(CoroutineUtil.WaitForSeconds(.25f, () =>
                {
                    m_FollowTarget.enabled = false;
                }));
            }
            
            return true;
        }
        
        public bool SetPosition(Vector2 position)
        {
            // Sets the position directly without a follow target, and a Vector2 becomes a Vector3
            // with z set to zero.
            transform.position = position;
            
            RefreshCameraOffset();
            
            return true;
        }

        public void SetOffset(Vector2 offset)
        {
            AddFollowTarget();
            m_FollowTarget.AdditionalScreenOffset = offset;
        }
        
        public void OnRecycle()
        {
            // Clears the target and re-enables the follow component, since a finished placement
            // that doesn't follow the head leaves it disabled.
            if (m_FollowTarget != null)
            {
                m_FollowTarget.Target = null;
                m_FollowTarget.enabled = true;
            }
        }

        private void RefreshCameraOffset()
        {
            // Looks up an offset component on the active Cinemachine virtual camera. Without one,
            // both offsets reset to zero and the scale resets to one.
            var cameraPopTextOffset = Camera.main.GetComponent<CinemachineBrain>().ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<CameraPopTextOffsetBhv>();
            AddFollowTarget();
            
            if (cameraPopTextOffset != null)
            {
                m_FollowTarget.AdditionalScreenOffset = cameraPopTextOffset.ScreenOffset;
                m_FollowTarget.AdditionalWorldOffset = cameraPopTextOffset.WorldOffset;
                transform.localScale = cameraPopTextOffset.Scale;

            }
            else
            {
                m_FollowTarget.AdditionalScreenOffset = Vector2.zero;
                m_FollowTarget.AdditionalWorldOffset = Vector3.zero;
                transform.localScale = Vector3.one;
            }
        }

        private void AddFollowTarget()
        {
            // The follow component is found or added once and then cached for the life of the
            // instance.
            if (m_FollowTarget != null) return;
            
            m_FollowTarget = gameObject.GetComponent<IFollowTarget>();
            
            if (m_FollowTarget == null)
            {
                // A plain Transform counts as world space and gets FollowTargetBhv, while a
                // RectTransform gets UIFollowWorldTargetBhv.
                if(IsWorldSpace)
                {
                    m_FollowTarget = gameObject.AddComponent<FollowTargetBhv>();
                }
                else
                {
                    m_FollowTarget = gameObject.AddComponent<UIFollowWorldTargetBhv>();
                }
            }
        }

        public void SetData(PopTextQueueElement element)
        {
            // The object name and the fallback localization id both come from the display type,
            // and a null type gives just pop_text_.
            var displayType = $"pop_text_{element.EffectDisplayType?.ToString()}";
            name = displayType;
            m_effectDisplayType = element.EffectDisplayType;
            
            // Flushes earlier values so a reused instance keeps no number, string or icon from its
            // previous use.
            DataContext.Flush();
            
            string locId = !string.IsNullOrEmpty(element.LocId) ? element.LocId : displayType;
            DataContext.SetStringValue(DATA_CONTEXT_KEY_VALUE, locId);
        
            // The number, string and sprite are written only when present, so their keys stay
            // unset otherwise.
            if(element.NumberData != null)
            {
                DataContext.SetFloatValue(DATA_CONTEXT_KEY_NUMERIC_VALUE, element.NumberData.Value);
            }
                
            if(!string.IsNullOrEmpty(element.StringData))
            {
                DataContext.SetStringValue(DATA_CONTEXT_KEY_STRING_VALUE, element.StringData);
            }
            
            if (element.SpriteData != null)
            {
                DataContext.SetSpriteValue(DATA_CONTEXT_KEY_ICON, element.SpriteData);
            }
        }
        
        public bool IsWorldSpace
        {
            get { return !(transform is RectTransform); }
        }

        private DataContextBhv DataContext
        {
            get
            {
                // The component is looked up on first access and then cached.
                if (m_DataContextBhv == null)
                {
                    m_DataContextBhv = GetComponent<DataContextBhv>();
                }

                return m_DataContextBhv;
            }
        }
        
        public PoolTagBhv PoolTag
        {
            get
            {
                if (m_PoolTagBhv == null)
                {
                    m_PoolTagBhv = GetComponent<PoolTagBhv>();
                }

                return m_PoolTagBhv;
            }
        }
        
        public EffectDisplayType EffectDisplayType => m_effectDisplayType;
    }
}
