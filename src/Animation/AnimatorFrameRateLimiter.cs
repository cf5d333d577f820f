/*
 * Drives an Animator at a lower, fixed rate: it holds the animator's speed at 0 and advances it
 * manually in whole frames of 1/targetFrameRate.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
	[AddComponentMenu("TalbeVik/Animation/Frame Limiter")]
	[RequireComponent(typeof(Animator))]
	public class AnimatorFramerateLimiter : MonoBehaviour
	{
		public int targetFrameRate = 12;
		Animator m_AnimatorCached;
		float m_Frametime;
		float m_accumulatedDeltaTime;

		void Awake()
		{
			CalculateFrameTime();
		}

		void OnValidate()
		{
			CalculateFrameTime();
		}

		void OnEnable()
		{
			if (m_AnimatorCached == null)
				m_AnimatorCached = GetComponent<Animator> ();

			m_AnimatorCached.speed = 0;
		}

		void OnDisable()
		{
			if (m_AnimatorCached != null)
				m_AnimatorCached.speed = 1;
		}

		void Update()
		{
			m_accumulatedDeltaTime += Time.deltaTime;
			if (m_accumulatedDeltaTime > m_Frametime)
			{
				// With the default 12 fps the frame time is about 0.0833 s; 0.2 s accumulated
				// gives 2 updates, advances 0.1667 s and carries the remaining 0.0333 s.
				float updates = Mathf.Floor(m_accumulatedDeltaTime / m_Frametime);
				m_accumulatedDeltaTime %= m_Frametime;
				m_AnimatorCached.speed = 1;
				m_AnimatorCached.Update(updates * m_Frametime);
				m_AnimatorCached.speed = 0;
			}
		}

		void CalculateFrameTime()
		{
			m_Frametime = 1.0f / targetFrameRate;
		}
	}
}
