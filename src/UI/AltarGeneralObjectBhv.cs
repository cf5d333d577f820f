/*
 * Drives an altar upgrade track entry whose icon plays timeline animations. A click animation runs
 * as the spend command handed to the base class. A hold animation plays while the icon is pressed
 * and the track can be bought, and release or hover exit stops and rewinds the director. Both Init
 * overloads set the stat name key from the track id. The resource overload also sets the track
 * icon and turns off milestone auto anchoring.
 */
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using System;
using Assets.Code.Unlock;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class AltarGeneralObjectBhv : AltarProgressTrackBaseBhv
	{	
		[SerializeField] private PlayableDirector m_iconDirector = null;

		[SerializeField] private PlayableAsset m_iconClickAsset = null;
		[SerializeField] private PlayableAsset m_iconHoldAsset = null;

		protected override void Awake()
		{
			base.Awake();
			//Set the appropriate time because it wont be available when we access it, because it occurs on the first Enable
			m_holdTime = (float)m_iconHoldAsset.duration;
		}

		public override void Init(UnlockTrackDefinition unlockTrackDef, ScrollRect scrollRect, Action trackSpendCmd = null)
		{
			// Any spend command passed in by the caller is replaced, so the base class always
			// receives the icon click animation as its spend action.
			trackSpendCmd = () =>
			{
				// Hold extrapolation keeps the click animation's last frame visible after it ends,
				// and rewinding before Play restarts it even if an earlier run is still going.
				m_iconDirector.extrapolationMode = DirectorWrapMode.Hold;
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector);
				m_iconDirector.Play(m_iconClickAsset);
			};

			base.Init(unlockTrackDef, scrollRect, trackSpendCmd);

			m_dataContextBhv.SetStringValue(TextTemplateKeys.STAT_NAME, "altar_upgrade_" + m_unlockTrackDefinition.m_Id);
		}

		public void Init(UnlockTrackDefinition unlockTrackDef, ScrollRect scrollRect, ResourceUnlockTrack unlockTrackResource)
		{
			Action trackSpendCmd = () =>
			{
				m_iconDirector.extrapolationMode = DirectorWrapMode.Hold;
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector);
				m_iconDirector.Play(m_iconClickAsset);
			};

			base.Init(unlockTrackDef, scrollRect, trackSpendCmd);

			m_dataContextBhv.SetStringValue(TextTemplateKeys.STAT_NAME, "altar_upgrade_" + m_unlockTrackDefinition.m_Id);
			m_dataContextBhv.SetSpriteValue(TextTemplateKeys.STAT_SPRITE, unlockTrackResource.m_trackIcon);

			SetMilestoneAutoAnchoringActive(false);
		}

		public override void OnIconHoldDown()
		{
			base.OnIconHoldDown();

			// The hold animation only starts when the upgrade button is interactable and
			// m_canPurchase is set. Release and hover exit still stop and rewind the director
			// either way.
			if (m_upgradeButton.interactable && m_canPurchase)
			{
				m_iconDirector.extrapolationMode = DirectorWrapMode.Hold;
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector);
				m_iconDirector.Play(m_iconHoldAsset);
			}
		}

		public override void OnIconHoldUp()
		{
			base.OnIconHoldUp();
			// Stopping and then rewinding leaves the icon on its first frame, which cancels a
			// partial hold or click animation.
			m_iconDirector.Stop();
			PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector);
		}

		public override void OnIconHoverExit()
		{
			base.OnIconHoverExit();
			m_iconDirector.Stop();
			PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_iconDirector);
		}

		public override void HandleLanguageChange()
		{
			base.HandleLanguageChange();
			// Sets the stat name again after a language change, using the same id-based key as
			// Init.
			m_dataContextBhv.SetStringValue(TextTemplateKeys.STAT_NAME, "altar_upgrade_" + m_unlockTrackDefinition.m_Id);
		}
	}
}
