/*
 * Attaches this component as a spacing override to the line layout of the team with the same
 * index, and detaches it when disabled. ExecuteInEditMode lets the override apply and draw gizmos
 * while editing, not only in play mode.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
  [ExecuteInEditMode]
  public class TeamLayoutOverrideBhv : MonoBehaviour
  {
    [SerializeField]
    private int m_TeamIndex;

    [SerializeField]
    private float m_Spacing = 0.5f;

    private TeamLayout m_affectedLayout;

    public int TeamIndex
    {
      get
      {
        return m_TeamIndex;
      }
    }

    public float Spacing
    {
      get
      {
        return m_Spacing;
      }
    }

    private void OnEnable()
    {
      StartCoroutine(Setup());
    }

    /// <summary>
    /// Polls once per frame until an object tagged TeamLayout exists, so the component may be
    /// enabled before that object is created.
    /// </summary>
    private IEnumerator Setup()
    {
      GameObject teamLayoutRoot = null;
      while (teamLayoutRoot == null)
      {
        teamLayoutRoot = GameObject.FindGameObjectWithTag("TeamLayout");

        if (teamLayoutRoot == null)
        {
          yield return null;
        }
      }

      // Every matching layout gets the override, but m_affectedLayout keeps only the last match,
      // and only that one is cleared in OnDisable.
      foreach (TeamLayout teamLayout in teamLayoutRoot.GetComponentsInChildren<TeamLayout>())
      {
        if (teamLayout.TeamIndex != m_TeamIndex)
        {
          continue;
        }
        teamLayout.InlineLayout.SetOverride(this);
        m_affectedLayout = teamLayout;
      }
    }

    private void OnDisable()
    {
      // Null-conditional so disabling before Setup has found a layout does nothing.
      m_affectedLayout?.InlineLayout.SetOverride(null);
      m_affectedLayout = null;
    }

    private void OnDrawGizmosSelected()
    {
      m_affectedLayout?.InlineLayout.OnDrawGizmosSelected();
    }
  }
}
