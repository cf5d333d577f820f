/*
 * Fades between overlay images chosen by the run's torch value, one image per threshold entry,
 * while a configured game mode is active. Entering that mode subscribes to torch changes (and to
 * battle start in combat) and picks the first image; leaving the mode unsubscribes. SetVignette
 * picks the active index and restarts lerps so the new image fades in and the previous one fades
 * out. Update writes each lerped alpha to its target every frame.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.UI {
  public class TorchVignetteBhv : UiBaseBhv, IGameModeEnterComplete, IGameModeExitStart {

    [SerializeField]
    private float m_fadeTime;

    [SerializeField]
    private List<VariableTAppearanceBhv<float, ScriptableFloatParameter>.AppearanceThreshold> m_thresholds = new List<VariableTAppearanceBhv<float, ScriptableFloatParameter>.AppearanceThreshold>();

    [SerializeField]
    private SelectionGameModeType m_gameModeType = new SelectionGameModeType(GameModeType.DRIVING);

    /// <summary>
    /// Parallel to m_thresholds by index and sized once in Awake.
    /// </summary>
    private List<LerpedValue<float>> m_alphas;
    /// <summary>
    /// Stays -1 until the first SetVignette picks an entry. It is never reset afterwards, not even
    /// by SetInactive.
    /// </summary>
    private int m_activeIndex = -1;


    protected override void Awake()
    {
      base.Awake();

      m_alphas = new List<LerpedValue<float>>();
      for (int i = 0; i < m_thresholds.Count; i++) {
        m_alphas.Add(new LerpedValue<float>(0, 0, m_fadeTime));
      }
    }

    protected override void Update()
    {
      for (int i = 0; i < m_thresholds.Count; i++) {
        LerpedValue<float> alpha = m_alphas[i];
        alpha.Update(Time.deltaTime);

        m_thresholds[i].m_target.SetAlpha(alpha.GetValue());
      }
    }

    /// <summary>
    /// Targets 0 for every alpha but leaves m_activeIndex set. If the next SetVignette picks the
    /// same index, that alpha fades back toward 1 and nothing is faded out.
    /// </summary>
    public void SetInactive() {
            for (int i = 0; i < m_alphas.Count; i++) {
                LerpedValue<float> alpha = m_alphas[i];
                alpha.Reset(alpha.GetValue(), 0);
            }
        }

    public void SetVignette(bool useTorchValue) {
      int prevIndex = -1;
      if (m_activeIndex >= 0) {
        prevIndex = m_activeIndex;
      }

      if (useTorchValue && RunBhv.Instance.TorchManager.HasPossibleTorchLevel) {
        float torchValue = RunBhv.Instance.RunValues.GetValue(RunValueType.TORCH);
        // Picks the last entry, in list order, whose threshold times 100 is at or below the torch
        // value. Example: thresholds 0.25, 0.5 and 0.75 with a torch value of 60 select index 1.
        // If the torch value is below every threshold, m_activeIndex keeps its previous value.
        for (int i = 0; i < m_thresholds.Count; i++) {
          VariableTAppearanceBhv<float, ScriptableFloatParameter>.AppearanceThreshold threshold = m_thresholds[i];
          if (torchValue >= threshold.m_threshold * 100f) {
            m_activeIndex = i;
          }
        }
      }
      else {
        // Without a torch value the last entry is used. An empty list gives -1, and nothing fades
        // in.
        m_activeIndex = m_thresholds.Count - 1;
      }

      if (m_activeIndex >= 0) {
        LerpedValue<float> alpha = m_alphas[m_activeIndex];
        alpha.Reset(alpha.GetValue(), 1, m_fadeTime);
      }

      // Fades out the old image only when the selection changed, so picking the same index again
      // just keeps it fading toward 1.
      if (prevIndex >= 0 && prevIndex != m_activeIndex) {
        LerpedValue<float> prevAlpha = m_alphas[prevIndex];
        prevAlpha.Reset(prevAlpha.GetValue(), 0, m_fadeTime);
      }
    }

    public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad) {
      if (enteringGameMode == m_gameModeType.GetSelection()) {
        bool isCombat = enteringGameMode == GameModeType.COMBAT;
        AddEventListeners(isCombat);

        // Outside combat the torch value always drives the vignette. In combat it does so only
        // when the combat UI exists and shows the torch; otherwise the last entry is used.
        bool useTorchValue = !isCombat || (CombatUiBhv.HasInstance(false) && CombatUiBhv.Instance.IsShowingTorch());
        SetVignette(useTorchValue);
      }
    }

    public void OnGameModeExitStart(GameModeType exitingGameMode) {
      if (exitingGameMode == m_gameModeType.GetSelection()) {
        bool isCombat = exitingGameMode == GameModeType.COMBAT;
        // Uses the same isCombat test as on entry, so the battle-begin listener is removed exactly
        // when it was added.
        RemoveEventListeners(isCombat);
      }
    }

    private void AddEventListeners(bool isCombat) {
      EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange, priority:-1000);
      if (isCombat) {
        EventManager.AddListener<EventBattleBegin>(HandleEventBattleBegin, priority: -1000); ;
      }
    }

    private void RemoveEventListeners(bool isCombat) {
      EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
      if (isCombat) {
        EventManager.RemoveListener<EventBattleBegin>(HandleEventBattleBegin);
      }
    }

    private void HandleEventRunValueChange(EventRunValueChanged evt) {
      // Ignores other run values, and ignores torch changes while this object is inactive in the
      // hierarchy.
      if (gameObject.activeInHierarchy && evt.m_RunValueType == RunValueType.TORCH) {
        SetVignette(true);
      }
    }

    private void HandleEventBattleBegin(EventBattleBegin evt) {
      // Battle start uses the torch value whether or not the combat UI shows the torch.
      SetVignette(true);
    }
  }
}
