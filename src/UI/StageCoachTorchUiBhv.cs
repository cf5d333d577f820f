/*
 * Shows the torch value in a UI element that hovers over the stagecoach's torch while in driving
 * mode. It also fills the torch tooltip and plays pop-text animations. Run events are only
 * listened to between OnGameModeEnterComplete and OnGameModeExitStart for DRIVING. Changes to the
 * torch value only raise a flag, and Update applies the latest value once the run has started.
 * Applying a value also sets the coach torch's look and plays torch audio when that look changes
 * tier. Update also finds the torch VFX transform and smoothly moves the element to its screen
 * position.
 */
using System.Collections;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.StageCoach;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Torch;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.UI
{
	public class StageCoachTorchUiBhv : UiElementBhv, IGameModeEnterComplete, IGameModeExitStart, IGameModeExitAsyncPreStart
	{
		[SerializeField] private DataContextBhv m_DataContextBhv = null;
		[SerializeField] private UIHoverStateBhv m_hoverState = null;
		[SerializeField] private DataContextBhv m_tooltipDataContext = null;

		[SerializeField] private Canvas m_rootCanvas = null;
		/// <summary>
		/// Offset in canvas units that places the element above the torch's projected screen point.
		/// </summary>
		[SerializeField] private float m_valueYOffset = 30.0f;

		/// <summary>
		/// A jump in the value larger than this ticks the number step by step instead of setting it
		/// at once.
		/// </summary>
		[SerializeField] private int m_valueThresholdToAnimate = 5;
		/// <summary>
		/// Smooth time passed to Vector3.SmoothDamp when following the torch.
		/// </summary>
		[SerializeField] private float m_lerpFollowTime = 0.105f;

		[SerializeField] private PlayableDirector m_coachPopTextDirector = null;
		[SerializeField] private PlayableAsset m_doomResistAnim = null;
		[SerializeField] private PlayableAsset m_lowTorchAmbushAnim = null;

		private Camera m_viewportCamera = null;
		private RectTransform m_transform = null;
		private Vector3 m_followVelocity = Vector3.one;
		/// <summary>
		/// Set only when DeactivateStageCoachTorch blanks the torch; RevealStageCoachTorch restores
		/// the torch's look only while this is set.
		/// </summary>
		private bool m_stageCoachTorchHidden = false;
		/// <summary>
		/// -1 means nothing has been shown yet, so the first update always sets the value directly,
		/// because the animation check needs 0 or more.
		/// </summary>
		private int m_curValue = -1;
		private int m_targetValue = 0;
		private bool m_needsToUpdateTorchValue = false;
		/// <summary>
		/// Null means the direction of the change is unknown, and then no torch tier audio is
		/// played.
		/// </summary>
		private bool? m_isUpdateTorchValueBrighter = null;
		private bool m_hasHovered = false;
		private Transform m_stageCoachTorchTransform = null;

		private void Reset()
		{
			ComponentUtils.PopulateComponentMembers(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Globals.RegisterPostInstallerCallback<GameInstaller>(UpdateNow);
			m_transform = GetComponent<RectTransform>();
			m_hoverState.ResetState();
		}

		private void AddEventListeners()
		{
			EventManager.AddListener<EventRunResist>(HandleEventRunResist, false, -1000);
			EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange, false, -1000);
			EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);

			m_hoverState.SubscribeHotkey();
		}

		private void RemoveEventListeners()
		{
			EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
			EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
			EventManager.RemoveListener<EventRunResist>(HandleEventRunResist);

			m_hoverState.UnsubscribeHotkey();
		}

		private void HandleEventRunResist(EventRunResist obj)
		{
			if (obj.m_ResistId == "doom")
			{
				// Show resistance amount
				var resistPercentage = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.RESISTANCE, "doom");
				// Turns the resistance fraction into a whole percent for the label, e.g. 0.254
				// becomes 25.
				var resistPercentageInt = MathUtils.RoundToInt(resistPercentage * 100.0f);

				m_DataContextBhv.SetStringValue("coach_text_label",
					string.Format(Singleton<Localization>.Instance.GetString("driving_doom_resist_label"), resistPercentageInt));

				// Rewinds first so that a pop text that is already playing starts over with the
				// new animation.
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_coachPopTextDirector);
				m_coachPopTextDirector.Play(m_doomResistAnim);
			}
		}

		/// <summary>
		/// Rebuilds the tooltip text in the new language from the stored target value; the numeric
		/// value text needs no translation.
		/// </summary>
		private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			var torchStateLocKey = TorchTooltipBhv.GetTorchStateLocKey(m_targetValue);
			var tooltipHeaderString = Singleton<Localization>.Instance.GetString(torchStateLocKey);
			m_tooltipDataContext.SetStringValue("torch_title", tooltipHeaderString);

			var heroTorchDescriptionString = TorchDescription.GetTorchManagerTagDescription("hero", SingletonMonoBehaviour<RunBhv>.Instance.TorchManager);
			m_tooltipDataContext.SetStringValue("torch_effects_heroes", heroTorchDescriptionString);

			var monsterDescriptionString = TorchDescription.GetTorchManagerTagDescription("monster", SingletonMonoBehaviour<RunBhv>.Instance.TorchManager);
			m_tooltipDataContext.SetStringValue("torch_effects_enemies", monsterDescriptionString);
		}

		public void ShowLowTorchAmbushPopText()
		{
			m_DataContextBhv.SetStringValue("coach_text_label",
				Singleton<Localization>.Instance.GetString("driving_torch_ambush_label"));

			PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_coachPopTextDirector);
			m_coachPopTextDirector.Play(m_lowTorchAmbushAnim);
		}

		protected override void Update()
		{
			// The flag stays set until the run has started, so a request made earlier is retried
			// every frame. Values applied here are never animated.
			if (m_needsToUpdateTorchValue && SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
			{
				UpdateTorchValue(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.TORCH), m_isUpdateTorchValueBrighter, false);
				m_needsToUpdateTorchValue = false;
				m_isUpdateTorchValueBrighter = null;
			}

			if (m_transform != null && SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				if (!m_hasHovered && m_hoverState.IsHoveringOver)
				{
					m_hasHovered = true;
				}

				// The torch VFX lookup is retried every frame until it succeeds, and the result is
				// then cached.
				if (m_stageCoachTorchTransform == null)
				{
					var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
					if (vehicleControl != null)
					{
						var rb = vehicleControl.VehicleRigidbody;
						if (rb != null)
						{
							var coachTorchController = rb.GetComponentInChildren<SpawnTorchVfxBhv>();
							if (coachTorchController != null)
							{
								m_stageCoachTorchTransform = coachTorchController.transform;
							}
						}
					}
				}
				if (m_stageCoachTorchTransform != null)
				{
					// Screen pixels are divided by the canvas scale factor to get canvas units; at
					// x = 960 and scale 2 the anchor x is 480.
					var scale = m_rootCanvas.scaleFactor;

					if (m_viewportCamera == null)
					{
						// When the camera is first cached, the element snaps straight to the torch
						// so that smoothing does not start from a stale position.
						m_viewportCamera = Camera.main;

						m_transform.anchoredPosition = new Vector3(
							(m_viewportCamera.WorldToScreenPoint(m_stageCoachTorchTransform.position).x / scale)
						,	(m_viewportCamera.WorldToScreenPoint(m_stageCoachTorchTransform.position).y / scale) + m_valueYOffset
						,	0.0f
						);
					}

					var screenPos = m_viewportCamera.WorldToScreenPoint(m_stageCoachTorchTransform.position);
					// Smoothdamp has strange behavior if you pass in an object behind the camera
					if (screenPos.z > 0.0f && !SingletonMonoBehaviour<MapMgrBhv>.Instance.IsDrivingThroughNarrationPanels())
					{
						// Hovering is allowed only while the torch is in front of the camera and
						// no narration panels are shown; otherwise the element stays where it is.
						m_hoverState.enabled = true;
						var smoothedPosition = Vector3.SmoothDamp(
							m_transform.anchoredPosition
						,	new Vector3(
								(screenPos.x / scale)
							,	(screenPos.y / scale) + m_valueYOffset
							,	0.0f
							)
						,	ref m_followVelocity
						,	m_lerpFollowTime
						);
						m_transform.anchoredPosition = smoothedPosition;
					}
					else
					{
						m_hoverState.enabled = false;
					}
				}
			}
		}

		private void HandleEventRunValueChange(EventRunValueChanged evt)
		{
			if (evt.m_RunValueType == RunValueType.TORCH && gameObject.activeInHierarchy)
			{
				// An equal previous and current value counts as not brighter.
				m_isUpdateTorchValueBrighter = evt.m_CurrentValue > evt.m_PreviousValue;
				m_needsToUpdateTorchValue = true;
			}
		}

		[ContextMenu("Update Now")]
		public void UpdateNow()
		{
			m_needsToUpdateTorchValue = true;
		}

		private void UpdateTorchValue(float torchValue, bool? isBrighter = null, bool animate = true)
		{
			// The value is floored for display, so 7.9 shows as 7.
			m_targetValue = Mathf.FloorToInt(torchValue);
			// With the current value at 20 and the target at 12, the gap of 8 is above the default
			// threshold of 5, so the value ticks when animate is true.
			if (m_curValue >= 0
			&&  Mathf.Abs(m_targetValue - m_curValue) > m_valueThresholdToAnimate
			&&  animate)
			{
				StartCoroutine(ShowAndTickTorchValue());
			}
			else
			{
				m_curValue = m_targetValue;
				m_DataContextBhv.SetStringValue("torch_value", m_curValue.ToString());
				m_tooltipDataContext.SetStringValue("torch_value", m_curValue.ToString());
			}

			var torchStateLocKey = TorchTooltipBhv.GetTorchStateLocKey(m_targetValue);
			var tooltipHeaderString = Singleton<Localization>.Instance.GetString(torchStateLocKey);
			m_tooltipDataContext.SetStringValue("torch_title", tooltipHeaderString);

			var heroTorchDescriptionString = TorchDescription.GetTorchManagerTagDescription("hero", SingletonMonoBehaviour<RunBhv>.Instance.TorchManager);
			m_tooltipDataContext.SetStringValue("torch_effects_heroes", heroTorchDescriptionString);

			var monsterDescriptionString = TorchDescription.GetTorchManagerTagDescription("monster", SingletonMonoBehaviour<RunBhv>.Instance.TorchManager);
			m_tooltipDataContext.SetStringValue("torch_effects_enemies", monsterDescriptionString);

			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					var newTorchStates = vehicleControl.TorchStates;
					if (newTorchStates != null)
					{
						// The active child is compared before and after SetAppearance so that
						// sound plays only when the torch tier really changes and the direction is
						// known.
						var prevChild = newTorchStates.GetActiveChild();
						newTorchStates.SetAppearance(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetPercentage(RunValueType.TORCH), false);
						if (newTorchStates.GetActiveChild() != prevChild && isBrighter.HasValue)
						{
							var coachTransform = vehicleControl.gameObject.transform;
							if (isBrighter.Value)
							{
								SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TorchlightUp, coachTransform);
							}
							else
							{
								SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TorchlightDown, coachTransform);
								// On reaching 0, the torch-out sound plays in addition to the
								// torch-down sound.
								if (m_targetValue == 0)
								{
									SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TorchlightOut, coachTransform);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Forces the hover panel open, waits, then steps the value by one every 0.025 s, so 20 to
		/// 12 takes 8 steps. The tooltip value is only set once ticking ends.
		/// </summary>
		private IEnumerator ShowAndTickTorchValue()
		{
			if (!m_hoverState.IsHoveringOver)
			{
				m_hoverState.IsHoveringOver = true;
				m_hoverState.PlayIntro();
			}

			yield return new WaitForSeconds(0.75f);

			while (m_curValue > m_targetValue)
			{
				m_curValue--;
				m_DataContextBhv.SetStringValue("torch_value", m_curValue.ToString());
				yield return new WaitForSeconds(0.025f);
			}
			while (m_curValue < m_targetValue)
			{
				m_curValue++;
				m_DataContextBhv.SetStringValue("torch_value", m_curValue.ToString());
				yield return new WaitForSeconds(0.025f);
			}

			// Clearing the flag before the 0.5 s wait lets a real hover set it again; the outro is
			// then skipped.
			m_hoverState.IsHoveringOver = false;

			yield return new WaitForSeconds(0.5f);

			m_tooltipDataContext.SetStringValue("torch_value", m_curValue.ToString());

			if (!m_hoverState.IsHoveringOver)
			{
				m_hoverState.PlayOutro();
			}
		}

		/// <summary>
		/// The hover flag guard keeps the intro from replaying while the element is already shown.
		/// </summary>
		public void ShowTorch()
		{
			if (!m_hoverState.IsHoveringOver)
			{
				m_hoverState.IsHoveringOver = true;
				m_hoverState.PlayIntroAndEvents();
			}
		}

		public void HideTorch()
		{
			if (m_hoverState.IsHoveringOver)
			{
				m_hoverState.IsHoveringOver = false;
				m_hoverState.PlayOutroAndEvents();
			}
		}

		/// <summary>
		/// Always hides the tooltip. With setTorchToNone, the coach torch is also set to zero
		/// appearance and marked as hidden for a later reveal.
		/// </summary>
		public void DeactivateStageCoachTorch(bool setTorchToNone)
		{
			m_tooltipDataContext.gameObject.SetActive(false);
			if (m_hoverState.IsHoveringOver)
			{
				m_hoverState.PlayOutro();
			}
			if(setTorchToNone && SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				m_stageCoachTorchHidden = true;
				var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					var newTorchStates = vehicleControl.TorchStates;
					if (newTorchStates != null)
					{
						newTorchStates.SetAppearance(0, false);
					}
				}
			}
		}

		public void ActivateStageCoachTorch()
		{
			gameObject.SetActive(true);
			// Hover state is reset before the reveal, so the element starts out closed.
			m_hoverState.ResetState();
			RevealStageCoachTorch();
		}

		public void RevealStageCoachTorch()
		{
			if(m_stageCoachTorchHidden && SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				m_stageCoachTorchHidden = false;
				var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					var newTorchStates = vehicleControl.TorchStates;
					if (newTorchStates != null)
					{
						newTorchStates.SetAppearance(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetPercentage(RunValueType.TORCH), false);
					}
				}
			}
		}

		public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode == GameModeType.DRIVING)
			{
				AddEventListeners();
				// Entering driving forces a fresh apply with no direction, so no tier sound plays
				// on entry.
				m_needsToUpdateTorchValue = true;
				m_isUpdateTorchValueBrighter = null;
			}
		}

		public void OnGameModeExitStart(GameModeType exitingGameMode)
		{
			if (exitingGameMode == GameModeType.DRIVING)
			{
				RemoveEventListeners();

				// Turn it off before the game mode animations run in case we are hovering it still.
				// This will suppress the various hover UI animations that glitch the game mode out
				if (m_hoverState.IsHoveringOver)
				{
					m_hoverState.IsHoveringOver = false;
					m_tooltipDataContext.gameObject.SetActive(false);
					m_hoverState.PlayOutro();
				}
			}
		}

		/// <summary>
		/// Returns false only when driving is being left for combat while the pop text director is
		/// still playing.
		/// </summary>
		public bool GameModeExitAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode)
		{
			return previousGameMode != GameModeType.DRIVING
				|| nextGameMode != GameModeType.COMBAT
				|| !PlayableDirectorUtil.IsPlaying(m_coachPopTextDirector);
		}
	}
}
