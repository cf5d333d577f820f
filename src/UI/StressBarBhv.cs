/*
 * Shows an actor's stress as a row of pips, one per point of the actor's clamped max stress, with
 * pips below the current stress colored active. Init builds the pips for the first actor it sees
 * and shows or hides the bar based on max stress. When Init is called again for the same actor, it
 * only adds pips if the max has grown. SetValue recolors the pips.
 */
using Assets.Code.Actor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI {
  public class StressBarBhv : MonoBehaviour {
    [SerializeField] private GameObject m_root;
    [SerializeField] private GameObject m_stressPipPrefab;
    [SerializeField] private Transform m_stressPipContainer;
    [SerializeField] private Color32 m_stressPipActiveColor;
    [SerializeField] private Color32 m_stressPipInactiveColor;
    [SerializeField] private List<Sprite> m_stressPipSprites;
    /// <summary>
    /// Pips with an index above this value get the large size; with the default of 2, the fourth
    /// pip onward is large.
    /// </summary>
    [SerializeField] private int m_largePipThreshold = 2;
    [SerializeField] private Vector2 m_smallSize;
    [SerializeField] private Vector2 m_largeSize;

    private int m_maxStress;
    private ActorInstance m_actor;
    private List<Image> m_stressPips = new List<Image>();
    private Action m_TestMinusAction;
    private Action m_TestPlusAction;

    public void Init(ActorInstance actor) {
      if (m_actor != actor) {
        m_actor = actor;
        m_maxStress = (int)m_actor.GetClampedStatValue(ActorStatType.STRESS_MAX);
        // Pips are built only when none exist yet; a later, different actor reuses the existing
        // pips without changing their count.
        if (m_stressPips.Count == 0) {
          for (int i = 0; i < m_maxStress; ++i) {
            AddStressPip(i);
          }

          SetValue(0);
        }

        if (m_maxStress == 0) {
          Hide();
        }
        else {
          Activate();
          SetValue((int)actor.Stress);
        }
      }
      else {
        // update max resolve if it changes
        m_maxStress = (int)m_actor.GetClampedStatValue(ActorStatType.STRESS_MAX);
        if (m_stressPips.Count < m_maxStress) {
          int pipCount = m_stressPips.Count;
          for (int i = 0; i < m_maxStress - pipCount; ++i) {
            AddStressPip(i + pipCount);
          }
        }
      }
    }

    private void AddStressPip(int index) {
      var PipGameObject = Instantiate<GameObject>(m_stressPipPrefab);
      PipGameObject.transform.SetParent(m_stressPipContainer, false);

      if (index > m_largePipThreshold) {
        PipGameObject.GetComponent<RectTransform>().sizeDelta = m_largeSize;
      }
      else {
        PipGameObject.GetComponent<RectTransform>().sizeDelta = m_smallSize;
      }
      Image image = PipGameObject.GetComponent<Image>();
      // Sprites cycle through every entry except the last; with 4 sprites the indices run 0, 1, 2,
      // 0, and so on.
      int spriteIndex = index % (m_stressPipSprites.Count - 1);
      image.sprite = m_stressPipSprites[spriteIndex];
      image.color = m_stressPipInactiveColor;
      m_stressPips.Add(image);

      PipGameObject.SetActive(true);
    }

    public void Activate() {
      if (m_root != null) {
        m_root.SetActive(true);
      }
      else {
        gameObject.SetActive(true);
      }
    }

    public void Hide() {
      if (m_root != null) {
        m_root.SetActive(false);
      }
      else {
        gameObject.SetActive(false);
      }
    }

    public void SetValue(int curStress) {
      for (int i = 0; i < m_stressPips.Count; ++i) {
        // Example: a stress of 2 colors pips 0 and 1 active and the rest inactive.
        if (i < curStress) {
          m_stressPips[i].color = m_stressPipActiveColor;
        }
        else {
          m_stressPips[i].color = m_stressPipInactiveColor;
        }
      }
    }

    public void SetTestMinus(Action testMinusAction) {
      m_TestMinusAction = testMinusAction;
    }

    public void SetTestPlus(Action testPlusAction) {
      m_TestPlusAction = testPlusAction;
    }

    public void OnTestMinus() {
      if (m_TestMinusAction != null) {
        m_TestMinusAction.Invoke();
      }
    }

    public void OnTestPlus() {
      if (m_TestPlusAction != null) {
        m_TestPlusAction.Invoke();
      }
    }
  }
}
