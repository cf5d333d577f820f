/*
 * Serves as the base for pooled popup graphics that follow a world transform. Update advances a
 * life timer each frame unless the graphic is set to last indefinitely. Once the timer passes
 * m_Lifetime, Update raises OnFinished and recycles the graphic through its pool tag. Unless
 * m_FollowBone is set, following stops at half the lifetime. Populate and SetTargetActor point the
 * follower at an actor bone named by m_bonePath.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
	[RequireComponent(typeof(UIFollowWorldTargetBhv))]
	public abstract class PopGraphicBase : MonoBehaviour, IPoolableEvents<GameObject>
	{
		[SerializeField, Tooltip("How long is this shown?")]
		protected float m_Lifetime = 2.0f;

		[SerializeField, Tooltip("Which bone / mapping should we try to attach to?")]
		protected string m_bonePath = "hit_head";

		[SerializeField, Tooltip("Should this bone continue to be followed after spawning?")]
		protected bool m_FollowBone = false;

		public LightweightAction<PopGraphicBase> OnFinished = new LightweightAction<PopGraphicBase>();
		private PoolTagBhv m_PoolTag = null;
		private UIFollowWorldTargetBhv m_FollowWorldTarget = null;
		/// <summary>
		/// Seconds since the last enable; OnEnable resets it to 0 so a pooled reuse starts fresh.
		/// </summary>
		private float m_Life = 0.0f;
		private bool m_lastIndefinitely;
		protected bool m_isInLine;

		public UIFollowWorldTargetBhv FollowWorldTarget
		{
			get
			{
				if (m_FollowWorldTarget == null)
				{
					m_FollowWorldTarget = GetComponent<UIFollowWorldTargetBhv>();
				}

				return m_FollowWorldTarget;
			}
		}

		public bool IsAlive
		{
			// A lifetime of 0 or less is never alive. With m_Lifetime 2, the graphic is alive
			// while m_Life is below 2.
			get { return m_Lifetime > 0.0f && m_Life < m_Lifetime; }
		}

		public bool LastingIndefinitely
		{
			get { return m_lastIndefinitely; }
		}

		protected virtual void OnEnable()
		{
			m_Life = 0.0f;
		}

		protected virtual void Update()
		{
			if (!m_lastIndefinitely)
			{
				m_Life += Time.deltaTime;
			}

			// This runs on every Update while the graphic is not alive; recycling through the pool
			// tag is what ends it.
			if (!IsAlive)
			{
				OnFinished?.Invoke(this);

				if (m_PoolTag != null)
				{
					m_PoolTag.Recycle();
				}
			}

			// With m_Lifetime 2 and m_FollowBone false, following stops once m_Life reaches 1 and
			// the graphic stays where it is. While indefinite, m_Life does not grow, so this point
			// is not reached.
			if (m_Lifetime > 0.0f && !m_FollowBone && FollowWorldTarget.enabled && m_Life >= m_Lifetime / 2.0f)
			{
				// Stop following the track bone when the life passes halfway (because deaths are neat)
				FollowWorldTarget.enabled = false;
			}
		}

		public virtual void OnRecycle()
		{
			// Clears the indefinite flag so the next spawn counts down again.
			SetIndefinite(false);
		}

		public virtual void OnSpawned(IRecycler<GameObject> poolRecycler)
		{
			m_PoolTag = GetComponent<PoolTagBhv>();
		}

		public void SetIndefinite(bool indefinite)
		{
			m_lastIndefinitely = indefinite;
		}

		public virtual void Dismiss()
		{
			// Jumps to the end of life so the next Update finishes it, even when indefinite,
			// because IsAlive looks only at m_Life.
			m_Life = m_Lifetime;
		}

		public virtual void Populate(uint actorGuid)
		{
			QueryActorTransform queryActorTransform = QueryActorTransform.Trigger(actorGuid, m_bonePath);
			Transform transform = queryActorTransform.Transform;

			FollowWorldTarget.enabled = true;
			FollowWorldTarget.Target = transform;

			// Kept for subclasses; Populate sets it, but SetTargetActor does not.
			m_isInLine = queryActorTransform.IsInLine;
		}
		
		public void SetTargetActor(ActorBhv actorBhv)
        {
			Transform transform = actorBhv.GetAnimationBone(m_bonePath);

			FollowWorldTarget.enabled = true;
			FollowWorldTarget.Target = transform;
        }
		
	}

}
