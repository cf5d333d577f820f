/*
 * Applies IK each IK pass: it aims the head at lookTarget and pulls each configured limb toward
 * its target, with an optional elbow or knee hint.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
	[RequireComponent (typeof(Animator))]
	public class AnimatorIKController : MonoBehaviour
	{
		private Animator m_myAnimator;

		[Header("Head Look")]
		public Transform lookTarget;
		[Range(0,1)]
		public float look_GlobalWeight;
		[Range(0,1)]
		public float look_HeadWeight = 1;
		[Range(0,1)]
		public float look_BodyWeight;
		[Range(0,1)]
		public float look_ClampWeight = 0.5f;

		[Header("Limbs")]
		public LimbIKSettings[] limbIK;



		void Start()
		{
			// Cached in Start and used by OnAnimatorIK, which Unity calls only after the component
			// has started.
			m_myAnimator = GetComponent<Animator>();
		}

		void OnAnimatorIK()
		{
			if(lookTarget != null)
			{
				m_myAnimator.SetLookAtPosition (lookTarget.position);
				// Argument order is global, body, head, eyes and clamp weight; the eye weight is
				// fixed at 0, and a clamp of 0.5 limits how far the look can turn.
				m_myAnimator.SetLookAtWeight(look_GlobalWeight, look_BodyWeight, look_HeadWeight, 0.0f, look_ClampWeight);
			}

			foreach (LimbIKSettings settings in limbIK) 
			{
				// An entry without a target is skipped entirely, including its hint.
				if (settings.target != null)
				{
					m_myAnimator.SetIKPosition (settings.avatarLimb, settings.target.position);
					m_myAnimator.SetIKPositionWeight (settings.avatarLimb, settings.weight);

					if (settings.hintTarget != null) 
					{
						// Maps each of the four limb goals to its hint; any other value logs a
						// warning and keeps LeftElbow.
						var hintGoal = AvatarIKHint.LeftElbow;
						switch (settings.avatarLimb) 
						{
							case AvatarIKGoal.LeftFoot:
								hintGoal = AvatarIKHint.LeftKnee;
								break;
							case AvatarIKGoal.RightFoot:
								hintGoal = AvatarIKHint.RightKnee;
								break;
							case AvatarIKGoal.LeftHand:
								hintGoal = AvatarIKHint.LeftElbow;
								break;
							case AvatarIKGoal.RightHand:
								hintGoal = AvatarIKHint.RightElbow;
								break;
							default:
								Debug.LogWarningFormat ("No hint goal set for {0}", settings.avatarLimb.ToString ());
								break;
						}

						m_myAnimator.SetIKHintPosition (hintGoal, settings.hintTarget.position);
						m_myAnimator.SetIKHintPositionWeight (hintGoal, settings.hintWeight);
					}
				}
			}
		}


		/// <summary>
		/// Per-limb IK entry. hintWeight starts at 0, so a hint has no effect until it is raised.
		/// </summary>
		[System.Serializable]
		public class LimbIKSettings
		{
			public AvatarIKGoal avatarLimb;
			public Transform target;
			public Transform hintTarget;
			[Range(0, 1)]
			public float weight = 1f;
			[Range(0, 1)]
			public float hintWeight;
		}
	}
}
