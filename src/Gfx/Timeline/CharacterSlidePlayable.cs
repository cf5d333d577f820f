/*
 * Slides a team's zoom-in layout, or one spacing element in it, over a clip's duration when the
 * current performer's skill resource is a zoom-in skill. The asset creates this behaviour and
 * calls SetOwner, and the track later calls SetCharacterSlideTrack. That call runs Refresh, which
 * finds the presentation component above the owner and picks the offset target, so the owner must
 * be set first. Each frame an offset is built from clip progress, scaled by the clip weight and
 * stored on the target with this behaviour as its key. Stopping the graph or changing the target
 * removes that entry.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx.Timeline
{
	public class CharacterSlidePlayable : PlayableBehaviour
	{
		private CharacterSlidePlayableAsset m_Asset;
		private CharacterSlideTrack m_SlideTrackRef;
		private CombatPresentationBhv m_CombatPresentationBhv;

		private GameObject m_Owner;
		private ILayoutOffset m_Target;

		public static ScriptPlayable<CharacterSlidePlayable> Create(PlayableGraph graph, CharacterSlidePlayableAsset characterSlidePlayableAsset)
		{
			ScriptPlayable<CharacterSlidePlayable> scriptPlayable = ScriptPlayable<CharacterSlidePlayable>.Create(graph);
			scriptPlayable.GetBehaviour().m_Asset = characterSlidePlayableAsset;

			return scriptPlayable;
		}

		public void SetOwner(GameObject owner)
		{
			m_Owner = owner;
		}

		public void SetCharacterSlideTrack(CharacterSlideTrack characterSlideTrack)
		{
			m_SlideTrackRef = characterSlideTrack;
			Refresh();
		}

		public override void OnGraphStop(Playable playable)
		{
			if (m_Target == null)
			{
				return;
			}

			m_Target.RemoveOffset(this);
		}

		public override void PrepareFrame(Playable playable, FrameData info)
		{
			if (m_Target == null || m_CombatPresentationBhv == null)
			{
				return;
			}

			// Progress is time divided by duration, clamped to 0..1. With a fixed duration of 1
			// and a time of 0.4, 40% of the distance is applied, and past the end the full
			// distance stays applied.
			double time = (float)playable.GetTime();
			double duration = m_Asset.UseClipDuration ? playable.GetDuration() : m_Asset.FixedDuration;

			float delta = Mathf.Clamp01((float)(time / duration));

			ResourceZoomInSkill resourcezoominskill = null;
			Vector2 offset = Vector2.zero;

			IReadOnlyList<CombatActorBhv> performers = m_CombatPresentationBhv.GetCurrentPerformers(m_SlideTrackRef.PresentationIndex);
			IReadOnlyList<CombatActorBhv> targets = m_CombatPresentationBhv.GetTargets(m_SlideTrackRef.PresentationIndex);

			foreach (CombatActorBhv performer in performers)
			{
				if (performer.CurrentSkillPresentation != null)
				{
					resourcezoominskill = performer.CurrentSkillPresentation.SkillResource as ResourceZoomInSkill;
					break;
				}
			}

			if (resourcezoominskill != null)
			{
				if (targets.Count > 0 && performers[0].ActorTeamIndex != targets[0].ActorTeamIndex)
				{
					IReadOnlyList<CombatActorBhv> refActorList = null;

					switch (m_SlideTrackRef.TargetTeam)
					{
						case TeamType.Performer:
							refActorList = performers;
							break;
						case TeamType.Enemy:
							refActorList = targets;
							break;
					}

					// For actors larger than one, x moves by (size - 1) * 0.25. For a size 3
					// actor, (1 - 3) * 0.25 = -0.5 is subtracted, giving +0.5.
					if (refActorList[0] != null && refActorList[0].Size > 1)
					{
						offset.x -= (1 - refActorList[0].Size) * 0.25f;
					}
				}

				if (!resourcezoominskill.IsSlideBackward)
				{
					offset += m_Asset.ForwardDistance * delta;
				}
				else
				{
					Vector2 slideBackwardDistance = m_Asset.BackwardDistance;
					slideBackwardDistance.x *= -1;
					offset += slideBackwardDistance * delta;
				}
			}

			// The clip weight fades the offset while blending; a weight of 0 still stores a zero
			// offset instead of removing the entry.
			offset *= info.weight;

			m_Target.SetOffset(this, offset);
		}

		/// <summary>
		/// Clears this behaviour's entry on the old target first, so no offset is left on a layout
		/// that is no longer driven.
		/// </summary>
		public void SetTarget(ILayoutOffset target)
		{
			if (m_Target != null)
			{
				m_Target.RemoveOffset(this);
			}

			m_Target = target;
		}

		private void Refresh()
		{
			int teamIndex = 0;

			m_CombatPresentationBhv = m_Owner.GetComponentInParent<CombatPresentationBhv>();
			if (m_CombatPresentationBhv == null)
			{
				Debug.LogWarning("Could not find CombatPresentationBhv. CharacterSlideTrack will do nothing", m_Owner);
				return;
			}

			TeamLayout[] teamLayouts = m_Owner.transform.root.GetComponentsInChildren<TeamLayout>(true);

			IReadOnlyList<CombatActorBhv> performers = m_CombatPresentationBhv.GetCurrentPerformers(m_SlideTrackRef.PresentationIndex);
			if (performers.Count > 0)
			{
				teamIndex = performers[0].ActorTeamIndex;
			}

			if (m_SlideTrackRef.TargetTeam == TeamType.Enemy)
			{
				// Team indices are treated as 0 or 1; Enemy switches to the other team and offsets
				// its whole zoom-in layout.
				teamIndex = teamIndex == 0 ? 1 : 0;
				SetTarget(teamLayouts[teamIndex].ZoomInLayout);
			}
			else
			{
				// On the performer's team, a negative index offsets the whole layout and any other
				// index offsets only that element.
				if (m_SlideTrackRef.PerformerTargetIndex < 0)
				{
					SetTarget(teamLayouts[teamIndex].ZoomInLayout);
				}
				else
				{
					ActorSpacingElement element = teamLayouts[teamIndex].ZoomInLayout.GetElementByIndex(m_SlideTrackRef.PerformerTargetIndex);
					SetTarget(element);
				}
			}
		}
	}
}
