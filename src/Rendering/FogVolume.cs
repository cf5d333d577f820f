using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cinemachine;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;
using Assets.Code.Utils;
using Assets.Code.Run;
namespace Assets.Code.Rendering
{
	/// <summary>
	/// This component can be attached to objects with a collider to visualize how fog affects them.
	/// Fog blends into it with settings from the attached FogProfile.
	/// </summary>
	[ExecuteAlways]
	public class FogVolume : MonoBehaviour
	{
		public FogProfile m_Profile;

		/// <summary>
		/// Determines whether or not the settings should apply globally, regardless of position.
		/// Note that you will still need to fill in Colliders,
		/// but those colliders will have no visual effect.
		/// </summary>
		public bool m_Global = true;

		/// <summary>
		/// The distance (from the attached Collider) to start blending from.
		/// A value of 0 means there will be no blending and the Volume overrides will be
		/// applied immediatly upon entry to the attached Collider.
		/// </summary>
		[Min(0)]
		[Tooltip("The distance (from the attached Collider) to start blending from. "
					 + "A value of 0 means there will be no blending and the Volume overrides will be "
					 + "applied immediatly upon entry to the attached Collider.")]
		public float blendDistance;

		/// <summary>
		/// How strong the fog will be when fully behind the given collider, or any distance beyond it.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		private float m_Weight;

		public float m_Priority;

		public bool m_SetRendererOnInRange;
		public int m_Renderer;
		[SerializeField]
		private bool m_AlwaysDrawGizmos;

		bool m_InRange;
		bool m_PreviousGlobal;
		float m_PreviousWeight;
		float m_PreviousPriority;
		float m_PreviousBlendDist;

		/// <summary>
		/// Shared across every loaded scene; kept sorted by descending Priority after each add or
		/// remove, so callers may rely on Volumes[0] being the highest priority.
		/// </summary>
		static List<FogVolume> volumes = new List<FogVolume>();
		/// <summary>
		/// Holds only volumes whose Ready is true, sorted by descending Priority. RefreshEligible
		/// and OnDisable are the only places that change it.
		/// </summary>
		static List<FogVolume> eligible = new List<FogVolume>();

		List<Collider> colliders;

		static Transform trigger;

		float closestSqr;
		Vector3 triggerPos;

		const  float COOLDOWN = 0.0333f;
		float cooldown;

		Coroutine m_Routine;

		void Reset() => colliders = GetComponents<Collider>().ToList();

		public static List<FogVolume> ReloadEligible()
		{
			// A local list built fresh from volumes; the static eligible field is left untouched.
			List<FogVolume> eligible = volumes.FindAll(v => v.Ready).OrderByDescending(v => v.Priority).ToList();

			// If exactly one volume shares the top priority at full Weight, it wins on its own.
			// For example, priorities 5, 5, 2 where only one of the 5s has Weight 1 gives a
			// single-element list; two full-weight 5s keep the whole list.
			if(eligible.Count > 1 && eligible.Count(v => v.Priority == eligible[0].Priority && v.Weight == 1f) == 1)
			{
				eligible = new List<FogVolume>{ eligible.First(v => v.Priority == eligible[0].Priority && v.Weight == 1f) };
			}

			return eligible;
		}

		public static List<FogVolume> GetActiveVolumes()
		{
			var selectedVolumes = new List<FogVolume>();
			Vector3 trigPos = Trigger ? Trigger.position : Vector3.zero;
			foreach(FogVolume v in Volumes)
			{
				if(!v.enabled || v.Profile == null || v.Weight <= 0f)
				{
					continue;
				}

				if(v.Global)
				{
					selectedVolumes.Add(v);
				}

				else if(v.Colliders.Count != 0)
				{
					float smallestDist = Mathf.Infinity;
					foreach(Collider col in v.Colliders)
					{
						if(!col.enabled) continue;

						// The offset is halved before squaring, so the value is a quarter of the
						// true squared distance. A point 4 units away gives (4/2)^2 = 4, which
						// then passes a blendDistance of 2. RecalculateDistance and the gizmos use
						// the same scale.
						float temp = ((col.ClosestPoint(trigPos) - trigPos) / 2f).sqrMagnitude;
						if(temp < smallestDist)
						{
							smallestDist = temp;
						}
					}

					// This writes to the volume's own state, so calling this query also changes
					// each local volume's Weight and Ready.
					v.closestSqr = smallestDist;

					float blendDistSqr = v.blendDistance * v.blendDistance;

					// Check in range so we don't process closest point for no reason
					if(smallestDist <= blendDistSqr)
					{
						selectedVolumes.Add(v);
					}
				}
			}

			return selectedVolumes;
		}

		#region Unity Events
		private void OnEnable()
		{
			colliders = GetComponents<Collider>().ToList();

			if(volumes != null && !volumes.Contains(this))
			{
				volumes.Add(this);

				// Re-sorting keeps volumes in descending Priority order. Changing Priority later
				// does not re-sort this list.
				volumes = volumes.OrderByDescending(v => v.Priority).ToList();
			}

			// GetTrigger may swap in a camera here, so the second check reads whatever it stored.
			if(GetTrigger() && Trigger)
			{
				triggerPos = Trigger.position;
			}

			RecalculateDistance();

			RefreshEligible();
			EventManager.AddListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged);
			EventManager.AddListener<EventCombatResultsStateChanged>(OnEventCombatResultsStateChanged);
		}

        void OnDisable()
		{
			bool refresh = false;
			// eligible is cleared before Debug.LogError runs, so a disabled volume stops
			// contributing even when its profile is missing.
			if(eligible != null && eligible.Contains(this))
			{
				eligible.Remove(this);

				eligible = eligible.OrderByDescending(v => v.Priority).ToList();
				refresh = true;
			}

			if(m_Profile == null)
				Debug.LogError($"FogVolume missing a Profile on object: {gameObject.name} in scene: {gameObject.scene.name}");
			else if(m_Profile && m_Profile && m_Profile.m_Settings && m_Profile.m_Settings.Equals(DDFog.GlobalSettings))
			{
				DDFog.ClearGlobalSettings();
				refresh = true;
			}

			if(refresh)
			{
				DDFog.Refresh();
			}

			EventManager.RemoveListener<EventCombatResultsStateChanged>(OnEventCombatResultsStateChanged);
			EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged);
		}

        private void OnDestroy()
        {
			if(volumes.Contains(this))
			{
				volumes.Remove(this);

				volumes = volumes.OrderByDescending(v => v.Priority).ToList();
			}
        }

		public void RefreshEligible()
		{
			if(Ready && !eligible.Contains(this))
			{
				eligible.Add(this);

				eligible = eligible.OrderByDescending(v => v.Priority).ToList();
				DDFog.Refresh();
			}
			else if(!Ready && eligible.Contains(this))
			{
				eligible.Remove(this);

				eligible = eligible.OrderByDescending(v => v.Priority).ToList();
				// A volume that drops out of eligible has BlendWeight reset, so no stale blend
				// survives into DDFog.Refresh.
				BlendWeight = 0f;
				DDFog.Refresh();
			}
			else if(Ready)
			{
				List<FogVolume> sorted = eligible.OrderByDescending(v => v.Priority).ToList();
				if(!sorted.SequenceEqual(eligible))
				{
					eligible = sorted;
					DDFog.Refresh();
				}
			}
		}

		private void Update()
		{
			bool refresh = false;

			// The m_Previous* fields mirror the serialized values so that Inspector edits, which
			// bypass the property setters, are still detected once per frame.
			if(m_Global != m_PreviousGlobal)
			{
				m_PreviousGlobal = m_Global;
				if(!Global)
				{
					colliders = GetComponents<Collider>().ToList();

					RecalculateDistance();
					refresh = true;
				}
				else
				{
					RefreshEligible();
				}
			}

			if(m_Weight != m_PreviousWeight)
			{
				RefreshEligible();

				m_PreviousWeight = m_Weight;
			}
			if(m_Priority != m_PreviousPriority)
			{
				RefreshEligible();

				m_PreviousPriority = m_Priority;
			}
			if(blendDistance != m_PreviousBlendDist)
			{
				// RecalculateDistance at most once per frame. The refresh flag records that it
				// already ran for the Global change.
				if(!refresh)
				{
					RecalculateDistance();
					refresh = true;
				}

				m_PreviousBlendDist = blendDistance;
			}

			if(!Global && trigger)
			{
				// While inside the collider the trigger events keep the state current, so polling
				// stops during play. In edit mode the trigger events do not fire, so polling
				// always runs.
				if(!InCollider || !Application.isPlaying)
				{
					// Uses unscaled time so the polling keeps going while the game is paused or
					// timescale is 0. COOLDOWN is about 30 checks per second.
					cooldown -= Time.unscaledDeltaTime;
					if(cooldown <= 0)
					{
						if(!refresh) RecalculateDistance();
						cooldown = COOLDOWN;
					}
				}
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			// Any tag that contains "camera", in any letter case, counts.
			if(other.gameObject.tag.ToLowerInvariant().Contains("camera"))
				InCollider = true;
		}

		private void OnTriggerExit(Collider other)
		{
			if(other.gameObject.tag.ToLowerInvariant().Contains("camera"))
				InCollider = false;
		}
		#endregion

		#region Properties
		static bool TriggerOK => trigger && trigger.gameObject.activeSelf && trigger.gameObject.activeInHierarchy;

		/// <summary>
		/// closestSqr and BlendDistSqr are both in the quarter-scale units used by
		/// RecalculateDistance.
		/// </summary>
		public bool Ready => isActiveAndEnabled && Settings && m_Weight > 0f && (Global || InCollider || closestSqr <= BlendDistSqr);

		/// <summary>
		/// The settings to subscribe to.
		/// </summary>
		public FogSettings Settings
		{
			get
			{
				if(!m_Profile) return null;
				else return m_Profile.m_Settings;
			}
		}

		public FogProfile Profile
		{
			get => m_Profile;
			set
			{
				m_Profile = value;
				// Assumes a non-null profile with non-null settings. The assignment links the
				// settings back to their asset.
				m_Profile.m_Settings.Asset = m_Profile;
				RefreshEligible();
			}
		}

		public bool Blending => !Global && !InCollider && closestSqr <= BlendDistSqr;

		public bool InCollider
		{
			get => m_InRange;
			set
			{
				if(m_InRange != value)
				{
					m_InRange = value;
					RefreshEligible();
				}
			}
		}

		public float BlendDistSqr { get; private set; }
		/// <summary>
		/// How strong the fog will be when fully behind the given collider,
		/// or any distance beyond it.
		/// Automatically blends to this value while traveling into the given
		/// collider depending on the BlendDist.
		/// Set to 0 to have no fog be visible at all.
		/// </summary>
		public float Weight
		{
			// Local volumes fade linearly in squared space. With BlendDistSqr 4 and closestSqr 1,
			// the factor is 1 - 1/4 = 0.75. When BlendDistSqr is 0, the division gives infinity or
			// NaN before Clamp01 is applied.
			get => m_Weight * ((Global || InCollider) ? 1f : Mathf.Clamp01(1f - (closestSqr / BlendDistSqr)));
			set
			{
				float newVal = Mathf.Clamp01(value);
				if(m_Weight != newVal)
				{
					m_Weight = newVal;
					m_PreviousWeight = m_Weight;
					RefreshEligible();
				}
			}
		}

		/// <summary>
		/// If true, this FogVolume's settings will be applied
		/// to the entire scene containing this volume.
		/// </summary>
		public bool Global
		{
			get => m_Global;
			set
			{
				m_Global = value;
				m_PreviousGlobal = m_Global;
				RefreshEligible();
			}
		}

		Vector3 Closest { get; set; }

		/// <summary>
		/// Determines the processing order. VolumeManager sorts Volumes
		/// by highest priority first; this means you should ALWAYS assign
		/// your Global volume the lowest priority for it to properly work.
		/// </summary>
		public float Priority
		{
			get => m_Priority;
			set
			{
				m_Priority = value;
				m_PreviousPriority = value;
				RefreshEligible();
			}
		}

		/// <summary>
		/// Multiply by the FogProfile fog height distance to find the final result.
		/// </summary>
		public float BlendWeight { get; set; }

		/// <summary>
		/// Returns all of the attached FogVolume's Collider components.
		/// </summary>
		public IReadOnlyList<Collider> Colliders => colliders.AsReadOnly();

		/// <summary>
		/// The current FogVolume's that are affecting settings at this moment,
		/// sorted by highest priority and weight first.
		/// </summary>
		public static List<FogVolume> Eligible => eligible;

		/// <summary>
		/// All current FogVolume's, sorted by highest priority first.
		/// </summary>
		public static IReadOnlyList<FogVolume> Volumes => volumes.AsReadOnly();

		/// <summary>
		/// Sets a custom trigger to calculate FogVolumes based on. Defaults to the current gameplay camera.
		/// </summary>
		public static Transform Trigger
		{
			get => GetTrigger();
			set => trigger = value;
		}

		private string SceneType
		{
			get
			{
				// Matching is by substring and case-sensitive, and "combat" is checked first.
				if(gameObject.scene.name.Contains("combat"))
					return "combat";
				if(gameObject.scene.name.Contains("driving"))
					return "driving";

				return "standalone";
			}
		}
		#endregion

		private string[] combatTypes = new[]{
			"cave",
			"city",
			"farm",
			"forest",
			"valley"
		};

		private void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged evt)
		{
			// Acts only on transitions out of PRE_INTRO.
			if(evt.m_FromState != CombatPresentationState.PRE_INTRO)
				return;

			CombatScenarioData combat = RunBhv.Instance.CombatScenarioData;
			if(combat == null)
				return;

			if(combat.m_LoadedFrom == CombatSource.STORY_HERO)
			{
				GetTrigger(true);
				RecalculateDistance();
			}
		}

		private void OnEventCombatResultsStateChanged(EventCombatResultsStateChanged evt)
		{
			if(m_Routine != null)
				StopCoroutine(m_Routine);

			m_Routine = StartCoroutine(OnCombatResultsRoutine());
		}

		IEnumerator OnCombatResultsRoutine()
		{
			// The wait uses real time so a paused or zero timescale cannot stall it. Starting a
			// new run cancels any run still pending.
			yield return new WaitForSecondsRealtime(1f);

			GetTrigger(true);
			RecalculateDistance();

			m_Routine = null;
		}

		public static Transform GetTrigger(bool reload = false)
		{
			// With reload set, the trigger is re-resolved even if the current one is still valid.
			// The fallback order is the rendering camera, then the first active Cinemachine brain,
			// then Camera.main. If none is found, the old trigger is kept.
			if(!TriggerOK || reload)
			{
				if(Camera.current)
				{
					trigger = Camera.current.transform;
				}
				else if(CinemachineCore.Instance != null && CinemachineCore.Instance.BrainCount > 0)
				{
					CinemachineBrain brain = CinemachineCore.Instance.GetActiveBrain(0);
					if(brain)
						trigger = brain.transform;
				}
				else if(Camera.main)
				{
					trigger = Camera.main.transform;
				}
			}

			return trigger;
		}

		void RecalculateDistance()
		{
			BlendDistSqr = blendDistance * blendDistance;

			// True means the volume was outside the blend range before this recalculation.
			bool closeEnough = closestSqr > BlendDistSqr;

			{
				float smallestDist = Mathf.Infinity;

				// Returns before closestSqr is updated, so the last known distance is kept when
				// there is no camera.
				if(!Trigger) return;
				triggerPos = Trigger.position;

				foreach(Collider col in Colliders)
				{
					if(!col.enabled) continue;

					float temp = ((col.ClosestPoint(triggerPos) - triggerPos) / 2f).sqrMagnitude;

					if(temp < smallestDist)
					{
						smallestDist = temp;
					}
				}


				closestSqr = smallestDist;

				// Runs when the in/out state flips or when the volume is still out of range. Only
				// a contact distance of 0 sets m_InRange here, and the InCollider setter is
				// bypassed.
				if(closeEnough != (closestSqr > BlendDistSqr) || BlendDistSqr <= closestSqr)
				{
					m_InRange = closestSqr <= 0f;
					RefreshEligible();
				}
			}
		}

		private void OnDrawGizmos()
		{
			if(m_AlwaysDrawGizmos)
				OnDrawGizmosSelected();
		}

		private void OnDrawGizmosSelected()
		{
			DrawGizmos();
		}

		private void DrawGizmos()
		{
			if(m_Global || Colliders == null || Colliders.Count == 0) return;

			FXUtils.DrawLabel(transform, Vector3.up, "{0} ({1}/1)", name, Weight);

			Color color = Color.cyan;
			color.a = 0.5f;
			Gizmos.color = color;

			Vector3 lossyScale = transform.lossyScale;
			// Undoes the transform scale on blendDistance, so the range outline stays in world
			// units inside the scaled gizmo matrix.
			Vector3 invLossyScale = new Vector3(1f / lossyScale.x, 1f / lossyScale.y, 1f / lossyScale.z);

			Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, lossyScale);

			foreach(Collider col in Colliders)
			{
				if(!col.enabled) continue;
				Type colType = col.GetType();

				if(colType == typeof(BoxCollider))
				{
					BoxCollider cubeCol = (BoxCollider)col;

					// Base cube
					Gizmos.DrawCube(cubeCol.center, cubeCol.size);

					// Cube visualizing range from
					Gizmos.DrawWireCube(cubeCol.center, cubeCol.size + (invLossyScale * blendDistance * 4f));
				}
				else if(colType == typeof(SphereCollider))
				{
					SphereCollider sphereCol = (SphereCollider)col;

					// Base sphere
					Gizmos.DrawSphere(sphereCol.center, sphereCol.radius);

					// Sphere visualizing range from
					Gizmos.DrawWireSphere(sphereCol.center, sphereCol.radius + (invLossyScale.x * blendDistance * 2f));
				}
				else if(colType == typeof(MeshCollider))
				{
					MeshCollider mesh = (MeshCollider)col;
					if(!mesh.convex)
						mesh.convex = true;

					Gizmos.DrawMesh(mesh.sharedMesh);
					Gizmos.DrawWireMesh(mesh.sharedMesh, Vector3.zero, Quaternion.identity, Vector3.one + (invLossyScale * blendDistance * 4f));
				}
			}
		}
	}
}
