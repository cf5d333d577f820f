#define COMBAT_TORCH_TIMELINE

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.EventSystems;

using TMPro;

using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Tooltips;
using Assets.Code.Data.DynamicValue.Types;
using Assets.Code.UI.Widgets;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat;
using Assets.Code.UI.Managers;
using Assets.Code.Combat.Events;
using Assets.Code.Math;
using Assets.Code.Tutorial;
using Assets.Code.Tutorial.Events;

namespace Assets.Code.UI
{
	public class CombatTorchUiBhv : UiScreenWidgetBhv, IPointerEnterHandler, IPointerExitHandler, IOnCombatPresentationStateChange
	{
		[SerializeField] private DataContextBhv m_DataContextBhv;
		[SerializeField] private float m_DelayBeforeStoryClose = 1.25f;
		[SerializeField] private CanvasGroup m_torchValueAlpha;

		[Header("Combat Torch - Bar")] [Tooltip("Determines how much of the bar fill is visible.")] 
		[SerializeField] private Slider m_barSlider;
		[SerializeField] private Slider m_barSliderLeft;
		[SerializeField] private Image m_barFill;
		[SerializeField] private Image m_barFillLeft;
		[SerializeField] private PlayableDirector m_playableDirector;
		[SerializeField] private PlayableAsset m_increaseTimeline;
		[SerializeField] private PlayableAsset m_decreaseTimeline;
		
		[Header("Combat Torch - Hover Tooltip")]
		[SerializeField] private GameObject m_tooltipGO;
		
		[Header("Combat Torch - Flame Materials")]
		[SerializeField] private Image m_torchFlame;

		[SerializeField] private FloatDynamicValue m_LowThreshold;
		[SerializeField] private FloatDynamicValue m_MedThreshold;
		[SerializeField] private FloatDynamicValue m_HighThreshold;
		[SerializeField] private Material m_torchMaterialNoLight;
		[SerializeField] private Material m_torchMaterialLow;
		[SerializeField] private Material m_torchMaterialMed;
		[SerializeField] private Material m_torchMaterialHigh;

		[SerializeField] private Material m_barMaterialNoLight;
		[SerializeField] private Material m_barMaterialLow;
		[SerializeField] private Material m_barMaterialMed;
		[SerializeField] private Material m_barMaterialHigh;

		[SerializeField] private Transform m_yellowGlowObj;
		
		[Header("Dark Run")]
		[SerializeField] private GameObject m_baseRunVfxLoop;
		[SerializeField] private GameObject m_darkRunVfxLoop;
		[SerializeField] private Material m_darkRunAnimatedFlameMaterial;
		[SerializeField] private Material m_darkRunBarMaterial;
		
		[SerializeField] private Image m_barLeftBurnImage;
		[SerializeField] private Material m_baseLeftBurnMaterial;
		[SerializeField] private Material m_darkRunLeftBurnMaterial;
		
		[SerializeField] private Image m_barRightBurnImage;
		[SerializeField] private Material m_baseRightBurnMaterial;
		[SerializeField] private Material m_darkRunRightBurnMaterial;
		
		[SerializeField] private Image m_barMiddleBurnImage;
		[SerializeField] private Material m_baseMiddleBurnMaterial;
		[SerializeField] private Material m_darkRunMiddleBurnMaterial;
		
		[SerializeField] private Color m_baseGlowColour;
		[SerializeField] private Color m_darkRunGlowColour;
		
		private float m_accDelayStoryCloseTime = 0;
		private float m_setTorchValue = -1f;
		private float TorchPercent
		{
			get
			{ 
				return m_setTorchValue;
			}
			set
			{
				m_setTorchValue = value;
				m_AnimatingBar = false;
#if COMBAT_TORCH_TIMELINE
				m_timelineStarted = false;
#endif
				UpdateBarMaterials(value);
				UpdateText(value);
			}
		}
		private bool m_timelineStarted = false;
		private bool m_AnimatingBar = false;

		private CanvasGroup m_baseCanvasGroup;

		protected override void Awake()
		{
			base.Awake();
			PreInitUI();
			m_baseCanvasGroup = GetComponent<CanvasGroup>();
			m_yellowGlowObj.SetSiblingIndex(7);
			m_darkRunVfxLoop.transform.SetSiblingIndex(m_baseRunVfxLoop.transform.GetSiblingIndex());
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			
			AddInitListeners();

			if (RunBhv.HasInstance() && RunBhv.Instance.IsRunStarted)
			{
				UpdateBurnMaterials();
			}
		}

		protected override void Start()
		{
			base.Start();

			Globals.RegisterPostInstallerCallback<GameInstaller>(InitUI);
		}

		private void OnDisable()
		{
			RemoveInitListeners();
			
            m_tooltipGO.SetActive(false);
		}

		private void LateUpdate()
		{
			//Not Active or Nothing to Update Yet
			if(!this.gameObject.activeSelf || TorchPercent < 0)
			{
				return;
			}

            float barValueClampedRounded = MathUtils.Round(m_barSlider.value * 100f)/100.0f;
            float setValueClampedRounded = MathUtils.Round(TorchPercent * 100f)/100.0f;
			int IndexBarFill = Mathf.Clamp( MathUtils.FloorToInt( barValueClampedRounded*100.0f ), 0, 100 );
			int IndexTorchFill = Mathf.Clamp( MathUtils.FloorToInt( setValueClampedRounded*100.0f ), 0, 100 );

			if(IndexBarFill < IndexTorchFill)
			{
#if COMBAT_TORCH_TIMELINE
				if(!m_timelineStarted){
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_increaseTimeline);
					m_playableDirector.Play(m_increaseTimeline);
					m_timelineStarted = true;
				}
#endif
				//Animating Up
				if(m_AnimatingBar)
				{
					m_accDelayStoryCloseTime = 0f;
					m_barSlider.value += 0.01f;
					m_barSliderLeft.value += 0.01f;
					m_DataContextBhv.SetStringValue("torch_value", (IndexBarFill+1).ToString());
				}
			}
			else if(IndexBarFill > IndexTorchFill)
			{
#if COMBAT_TORCH_TIMELINE
				if(!m_timelineStarted){
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_decreaseTimeline);
					m_playableDirector.Play(m_decreaseTimeline);
					m_timelineStarted = true;
				}
#endif
				//Animating Down
				if(m_AnimatingBar)
				{
					m_accDelayStoryCloseTime = 0f;
					m_DataContextBhv.SetStringValue("torch_value", (IndexBarFill-1).ToString());
					m_barSlider.value -= 0.01f;
					m_barSliderLeft.value -= 0.01f;
				}
			}

			//Animating & Reached Target
			if(m_AnimatingBar && IndexBarFill == IndexTorchFill)
			{
				m_accDelayStoryCloseTime += Time.deltaTime;

				if(m_accDelayStoryCloseTime > m_DelayBeforeStoryClose)
				{
					m_AnimatingBar = false;
#if COMBAT_TORCH_TIMELINE
					m_timelineStarted = false;
#endif
				}
			}
		}

		private float TorchToPercent(float torchValue)
		{
			return MathUtils.Clamp01Copy(torchValue / 100);
		}

		public void PreInitUI()
		{
			m_barSliderLeft.value = TorchPercent;
			m_barSlider.value = TorchPercent;
		}

		public void InitUI()
		{
			IsVisible = true;

			if (RunBhv.Instance.IsRunStarted)
			{
				UpdateCurrentTorchValue();
			}
		}

		protected void AddInitListeners()
		{
			EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange, false, -1000);
			EventManager.AddListener<EventRunStarted>(HandleEventRunStarted, false, 0);
		}

		protected void RemoveInitListeners()
		{
			EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
			EventManager.RemoveListener<EventRunStarted>(HandleEventRunStarted);
		}

		private void HandleEventRunValueChange(EventRunValueChanged evt)
		{
			if (gameObject.activeInHierarchy && evt.m_RunValueType == RunValueType.TORCH)
			{
				UpdateCurrentTorchValue();
			}
		}

		private void HandleEventRunStarted(EventRunStarted campaignStartedEvent)
		{
			UpdateBurnMaterials();
			UpdateCurrentTorchValue();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			ShowTorchTooltip();

		}

		public void ShowTorchTooltip()
		{
			m_tooltipGO.SetActive(true);
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                m_torchValueAlpha.alpha = 1;
            }
			EventTutorialTypeTriggered.Trigger(TutorialType.TORCH_INTRO);
		}

		//If the pointer has left the object
		public void OnPointerExit(PointerEventData eventData)
		{
			HideTorchTooltip();
		}
		
		public void HideTorchTooltip()
		{
			m_tooltipGO.SetActive(false);
            if (GameModeMgr.CurrentMode == GameModeType.COMBAT)
            {
                m_torchValueAlpha.alpha = 0;
            }
		}

		public bool IsActive()
		{
			return gameObject.activeInHierarchy;
		}

		public override bool IsPresenting()
		{
			return IsActive() && (m_AnimatingBar || m_timelineStarted);
		}

		public bool IsBarAnimating()
		{
			return IsActive() && m_AnimatingBar;
		}

		public void SetBarAnimating()
		{
			if (CommonUiBhv.Instance != null && !CommonUiBhv.Instance.IsStoryScreenOpening)
				m_AnimatingBar = true;
			else
			{
				m_barSliderLeft.value = TorchPercent;
				m_barSlider.value = TorchPercent;
			}
		}

		public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
		{
			if (!Application.IsPlaying(this))
			{
				return;
			}

			if (enterState == CombatPresentationState.START_TURN
				|| enterState == CombatPresentationState.PLAYER_TURN || enterState == CombatPresentationState.ENEMY_TURN
				|| enterState == CombatPresentationState.BATTLE_OVER || enterState == CombatPresentationState.PARRY_END
				|| enterState == CombatPresentationState.APPLY_SKILL)
			{
				m_baseCanvasGroup.alpha = 1f;
			}
		}
		
		public void UpdateCurrentTorchValue()
		{
			if (RunBhv.Instance == null)
			{
				return;
			}
			
			if (RunBhv.Instance.TorchManager.HasPossibleTorchLevel)
			{
				gameObject.SetActive(true);
				float torchValue = RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH);
				float torchPercent = TorchToPercent(torchValue);
				TorchPercent = torchPercent;
				m_DataContextBhv.SetStringValue("torch_value", Mathf.FloorToInt(torchValue).ToString());
				return;
			}

			gameObject.SetActive(false);

		}

		public void UpdateBurnMaterials()
		{
			bool darkRun = RunBhv.Instance.StageCoach.IsDarkRun();
			
			//When DarkRun is on, the animated dark flame material is used, whilst in all other cases it is toggled off
			m_baseRunVfxLoop.SetActive(!darkRun);
			m_darkRunVfxLoop.SetActive(darkRun);

			if (darkRun)
			{
				m_torchFlame.material = m_darkRunAnimatedFlameMaterial;
				
				m_barFillLeft.material = m_darkRunBarMaterial;
				m_barFill.material = m_darkRunBarMaterial;
				
				m_barLeftBurnImage.material = m_darkRunLeftBurnMaterial;
				m_barRightBurnImage.material = m_darkRunRightBurnMaterial;
				m_barMiddleBurnImage.material = m_darkRunMiddleBurnMaterial;
				
				m_DataContextBhv.SetColorValue("glow_colour", m_darkRunGlowColour);
			}
			else
			{
				m_barLeftBurnImage.material = m_baseLeftBurnMaterial;
				m_barRightBurnImage.material = m_baseRightBurnMaterial;
				m_barMiddleBurnImage.material = m_baseMiddleBurnMaterial;
				
				m_DataContextBhv.SetColorValue("glow_colour", m_baseGlowColour);
			}
		}

		public void UpdateBarMaterials(float value)
		{
			if (RunBhv.Instance.StageCoach.IsDarkRun())
			{
				m_torchFlame.material = m_darkRunAnimatedFlameMaterial;
				
				m_barFillLeft.material = m_darkRunBarMaterial;
				m_barFill.material = m_darkRunBarMaterial;
			}
			else if (value <= 1 && value > m_HighThreshold)
			{
				m_torchFlame.material = m_torchMaterialHigh;

				m_barFillLeft.material = m_barMaterialHigh;
				m_barFill.material = m_barMaterialHigh;
			}
			else if (value <= m_HighThreshold && value > m_MedThreshold)
			{
				m_torchFlame.material = m_torchMaterialMed;

				m_barFillLeft.material = m_barMaterialMed;
				m_barFill.material = m_barMaterialMed;
			}
			else if (value <= m_MedThreshold && value > m_LowThreshold)
			{
				m_torchFlame.material = m_torchMaterialLow;

				m_barFillLeft.material = m_barMaterialLow;
				m_barFill.material = m_barMaterialLow;
			}
			else if (value <= m_LowThreshold)
			{
				m_torchFlame.material = m_torchMaterialNoLight;

				m_barFillLeft.material = m_barMaterialNoLight;
				m_barFill.material = m_barMaterialNoLight;
			}
			
		}

		public void UpdateText(float value)
		{
			//Title
			string torchStateLocKey = TorchTooltipBhv.GetTorchStateLocKey(value);
			string titleTxt = Localization.Instance.GetString(torchStateLocKey);
			m_DataContextBhv.SetStringValue("torch_title", titleTxt);
			//Left Column Tooltip: Effect on Heroes
			string torchEffectHeroesTxt = Torch.TorchDescription.GetTorchManagerTagDescription("hero", RunBhv.Instance.TorchManager);
			m_DataContextBhv.SetStringValue("torch_effects_heroes", torchEffectHeroesTxt);
			//Right Column Tooltip: Effect on Enemies
			string torchEffectsEnemiesTxt = Torch.TorchDescription.GetTorchManagerTagDescription("monster", RunBhv.Instance.TorchManager);
			m_DataContextBhv.SetStringValue("torch_effects_enemies", torchEffectsEnemiesTxt);
		}
		
		protected override void HandleEventLanguageFallbacksSet(Code.Locale.Events.EventLanguageFallbacksSet obj)
		{
			UpdateText(TorchPercent);
		}
	}
}
