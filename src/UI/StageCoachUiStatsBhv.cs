/*
 * Shows the stage coach's wheel and armor values as two rows of pips, one pip per point of the
 * run's maximum for that stat, filled up to the current run value. Handlers registered when the
 * screen opens and removed when it closes call UpdateStats. UpdateStats first resizes both rows to
 * the max stats, then runs a coroutine that fills or empties pips through timelines, staggers the
 * animations, and sets the tooltip texts. The last displayed counts are static, so any instance
 * animates only the change since the previous display. The four audio methods play a sound only
 * while an animated update is running.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Grid = UnityEngine.UI.GridLayoutGroup;

namespace Assets.Code.UI {
  public class StageCoachUiStatsBhv : UiScreenWidgetBhv {
    /// <summary>
    /// Template pip that is cloned under its own parent, once per wheel point, and hidden once the
    /// row is built; the armor template works the same way.
    /// </summary>
    [SerializeField] private GameObject m_wheelPipObj;
    [SerializeField] private GameObject m_armorPipObj;
    [SerializeField] private PlayableAsset m_fillAppearTimeline;
    [SerializeField] private PlayableAsset m_fillDisappearTimeline;
    [SerializeField] private TextTooltipBhv m_wheelTooltipBhv;
    [SerializeField] private TextTooltipBhv m_armorTooltipBhv;
    /// <summary>
    /// Clones made from the templates, where index i stands for point i+1; UpdateMaxValueObjects
    /// keeps their counts equal to the max stats.
    /// </summary>
    private List<GameObject> m_wheelObjectsAdded = new List<GameObject>();
    private List<GameObject> m_armorObjectsAdded = new List<GameObject>();
    /// <summary>
    /// Stops the handlers from being registered twice when Init is called again while the screen is
    /// open.
    /// </summary>
    private bool m_listenersAdded;
    private int m_targetWheelValue;
    private int m_targetArmorValue;
    /// <summary>
    /// Static, so every instance shares them across screen openings; the coroutine compares against
    /// the last count shown by any instance.
    /// </summary>
    private static int s_currentWheelValue;
    private static int s_currentArmorValue;
    /// <summary>
    /// Set when UpdateStats runs while the object is inactive, so that OnEnable can run the pending
    /// animated update.
    /// </summary>
    private bool m_updateOnEnable;
    /// <summary>
    /// True only during an animated UpdateStatsCoroutine; the audio methods check it.
    /// </summary>
    private bool m_shouldPointChangeSfxPlay;

    protected override void Awake() {
      base.Awake();
    }

    private void AddEventListeners() {
      if (!m_listenersAdded) {
        m_listenersAdded = true;
        EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange, false, 0);
        EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, false, -1000);
      }
    }

    /// <summary>
    /// Clears the flag whether or not the handlers were registered, so a later Init can register
    /// them again.
    /// </summary>
    private void RemoveEventListeners() {
      m_listenersAdded = false;
      EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
      EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
    }

    private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange obj) {
      // Only stage coach upgrade items affect these stats; other items and null definitions are
      // ignored.
      if (obj.m_itemDef != null && obj.m_itemDef.m_type == ItemType.STAGE_COACH_UPGRADE) {
        UpdateStats();
      }
    }

    private void HandleEventRunValueChange(EventRunValueChanged obj) {
      // Any run value change causes a full refresh, even when the value has nothing to do with the
      // coach.
      UpdateStats();
    }

    public override void OnScreenOpenStart() {
      base.OnScreenOpenStart();
      // Init snaps the pips to the current values without animation, because it calls
      // UpdateStats(false).
      Init();
    }

    protected override void OnEnable() {
      base.OnEnable();
      if (IsAwake && m_updateOnEnable) {
        m_updateOnEnable = false;
        // While the biome title is showing, the pending update is dropped, since the flag was
        // already cleared above.
        if (!CommonUiBhv.Instance.IsBiomeTitleDisplaying) {
          StartCoroutine(UpdateStatsCoroutine(true));
        }
      }
    }

    public void Init() {
      AddEventListeners();
      UpdateStats(false);
    }

    public override void OnScreenCloseStart() {
      base.OnScreenCloseStart();
      RemoveEventListeners();
    }

    /// <summary>
    /// animate by default
    /// </summary>
    public void UpdateStats(bool animate = true) {
      // Both rows must match the max stats before the coroutine indexes into them.
      UpdateMaxValueObjects();

      // Unity cannot start a coroutine on an inactive GameObject, so the update waits for
      // OnEnable.
      if (gameObject.activeInHierarchy) {
        StartCoroutine(UpdateStatsCoroutine(animate));
      }
      else {
        m_updateOnEnable = true;
      }
    }

    IEnumerator UpdateStatsCoroutine(bool animate) {
      List<PlayableDirector> showAnims = null;
      List<PlayableDirector> disappearAnims = null;

      m_shouldPointChangeSfxPlay = animate;
      //update wheel pips if needed
      {
        int wheelCount = MathUtils.RoundToInt(RunBhv.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS));
        for (int i = 0; i < m_wheelObjectsAdded.Count; ++i) {
          var playableDirector = m_wheelObjectsAdded[i].GetComponent<PlayableDirector>();

          if (i < wheelCount) //should be enabled
          {
            // A pip animates in only if it was empty before, meaning its index is at or above the
            // old count. Example: old 1, new 3, max 5 gives animated appears for pips 1 and 2, pip
            // 0 forced full, and pips 3 and 4 forced empty.
            if (s_currentWheelValue <= i && i < wheelCount && animate) {
              if (showAnims == null) {
                showAnims = new List<PlayableDirector>();
              }

              showAnims.Add(playableDirector);
              playableDirector.ResetPlayableDirectorToBeginning(m_fillAppearTimeline);
            }
            else {
              playableDirector.ForceDirectorToEndOfTimeline(m_fillAppearTimeline);
            }
          }
          else //should be disabled
          {
            if (wheelCount <= i && i < s_currentWheelValue && animate) {
              if (disappearAnims == null) {
                disappearAnims = new List<PlayableDirector>();
              }

              // Inserting at the front reverses the order, so the highest pip empties first.
              // Example: old 4, new 1 gives the list 3, 2, 1.
              disappearAnims.Insert(0, playableDirector);
              playableDirector.ResetPlayableDirectorToBeginning(m_fillDisappearTimeline);
            }
            else {
              playableDirector.ForceDirectorToEndOfTimeline(m_fillDisappearTimeline);
            }
          }
        }

        // Recorded even when not animating, so later animated updates compare against what is on
        // screen.
        s_currentWheelValue = wheelCount;
      }

      //update snake armor pips if needed
      {
        // Mirrors the wheel loop and adds to the same lists, so armor animations queue after the
        // wheel ones.
        int snakeCount = MathUtils.RoundToInt(RunBhv.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR));
        for (int i = 0; i < m_armorObjectsAdded.Count; ++i) {
          var playableDirector = m_armorObjectsAdded[i].GetComponent<PlayableDirector>();

          if (i < snakeCount) //should be enabled
          {
            if (s_currentArmorValue <= i && i < snakeCount && animate) {
              if (showAnims == null) {
                showAnims = new List<PlayableDirector>();
              }

              showAnims.Add(playableDirector);
              playableDirector.ResetPlayableDirectorToBeginning(m_fillAppearTimeline);
            }
            else {
              playableDirector.ForceDirectorToEndOfTimeline(m_fillAppearTimeline);
            }
          }
          else //should be disabled
          {
            if (snakeCount <= i && i < s_currentArmorValue && animate) {
              if (disappearAnims == null) {
                disappearAnims = new List<PlayableDirector>();
              }

              disappearAnims.Insert(0, playableDirector);
              playableDirector.ResetPlayableDirectorToBeginning(m_fillDisappearTimeline);
            }
            else {
              playableDirector.ForceDirectorToEndOfTimeline(m_fillDisappearTimeline);
            }
          }
        }

        s_currentArmorValue = snakeCount;
      }

      {
        string wheelLocKey = "stage_coach_wheel_stat_description";
        // The suffix is "_full" when the count reaches the max and "_empty" when it is zero; full
        // is checked first, so a max of 0 with a count of 0 gives "_full".
        if (s_currentWheelValue >= MathUtils.RoundToInt(RunBhv.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE))) {
          wheelLocKey += "_full";
        }
        else if (s_currentWheelValue == 0) {
          wheelLocKey += "_empty";
        }

        // The text is set through a callback registered on the tooltip; the lambda captures the
        // key chosen above.
        m_wheelTooltipBhv.AddPostStartCallback(() => {
          m_wheelTooltipBhv.Populate(Localization.Instance.GetString(wheelLocKey));
        });

        string armorLocKey = "stage_coach_armor_stat_description";
        if (s_currentArmorValue >= MathUtils.RoundToInt(RunBhv.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE))) {
          armorLocKey += "_full";
        }
        else if (s_currentArmorValue == 0) {
          armorLocKey += "_empty";
        }

        m_armorTooltipBhv.AddPostStartCallback(() => {
          m_armorTooltipBhv.Populate(Localization.Instance.GetString(armorLocKey));
        });
      }

      // All appear animations play one at a time, 0.25 s apart, before any disappear animation.
      // Example: 3 appears and 2 disappears means the last starts about 1 s after the first.
      if (showAnims != null) {
        foreach (var dir in showAnims) {
          dir.Play(m_fillAppearTimeline);
          yield return new WaitForSeconds(.25f);
        }
      }

      if (disappearAnims != null) {
        foreach (var dir in disappearAnims) {
          dir.Play(m_fillDisappearTimeline);
          yield return new WaitForSeconds(.25f);
        }
      }

      // Reached only if the coroutine runs to the end.
      m_shouldPointChangeSfxPlay = false;
    }

    /// <summary>
    /// Adds clones, or destroys them from the end, until each row's count equals its rounded max
    /// stat.
    /// </summary>
    private void UpdateMaxValueObjects() {
      {
        int maxWheelValue = MathUtils.RoundToInt(RunBhv.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE));
        if (m_wheelObjectsAdded.Count != maxWheelValue) {
          Transform parent = m_wheelPipObj.transform.parent;

          while (m_wheelObjectsAdded.Count != maxWheelValue) {
            if (m_wheelObjectsAdded.Count < maxWheelValue) {
              GameObject inst = Instantiate(m_wheelPipObj, parent);
              inst.SetActive(true);
              m_wheelObjectsAdded.Add(inst);
            }
            else {
              // Removing from the end keeps each surviving pip at the index that matches its
              // point.
              GameObject lastPip = m_wheelObjectsAdded[m_wheelObjectsAdded.Count - 1];
              m_wheelObjectsAdded.Remove(lastPip);
              Destroy(lastPip);
            }
          }

          // The template is a sibling of its clones; it is hidden, and each clone is activated on
          // its own.
          m_wheelPipObj.SetActive(false);

          // The parent config UI is told to recheck its notification icons only when a row's size
          // changed.
          var stageCoachConfigUi = GetComponentInParent<StageCoachConfigUiBhv>();
          if (stageCoachConfigUi != null) {
            stageCoachConfigUi.CheckButtonNotificationIcons();
          }
        }
      }

      {
        // Same resize steps as for the wheels, using the armor template and max stat.
        int maxArmorValue = MathUtils.RoundToInt(RunBhv.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE));
        if (m_armorObjectsAdded.Count != maxArmorValue) {
          Transform parent = m_armorPipObj.transform.parent;

          while (m_armorObjectsAdded.Count != maxArmorValue) {
            if (m_armorObjectsAdded.Count < maxArmorValue) {
              GameObject inst = Instantiate(m_armorPipObj, parent);
              inst.SetActive(true);
              m_armorObjectsAdded.Add(inst);
            }
            else {
              GameObject lastPip = m_armorObjectsAdded[m_armorObjectsAdded.Count - 1];
              m_armorObjectsAdded.Remove(lastPip);
              Destroy(lastPip);
            }
          }

          m_armorPipObj.SetActive(false);

          var stageCoachConfigUi = GetComponentInParent<StageCoachConfigUiBhv>();
          if (stageCoachConfigUi != null) {
            stageCoachConfigUi.CheckButtonNotificationIcons();
          }
        }
      }
    }

    /// <summary>
    /// Each of these four methods plays its sound only while an animated update is running.
    /// </summary>
    public void OnArmorPointAddedAudioSignal() {
      if (m_shouldPointChangeSfxPlay) {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StagecoachArmorPointAdded);
      }
    }

    public void OnArmorPointRemovedAudioSignal() {
      if (m_shouldPointChangeSfxPlay) {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StagecoachArmorPointRemoved);
      }
    }

    public void OnWheelPointAddedAudioSignal() {
      if (m_shouldPointChangeSfxPlay) {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StagecoachWheelPointAdded);
      }
    }

    public void OnWheelPointRemovedAudioSignal() {
      if (m_shouldPointChangeSfxPlay) {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StagecoachWheelPointRemoved);
      }
    }
  }
}
