/*
 * Pop text instance that can also show or hide a separate back panel object.
 */
using UnityEngine;

namespace Assets.Code.UI {
  public class TokenPopTextInstanceBhv : PopTextInstanceBhv {
    [SerializeField] private GameObject m_backPanelGO;

    public void SetBackPanelActive(bool active) {
      m_backPanelGO.SetActive(active);
    }
  }
}
