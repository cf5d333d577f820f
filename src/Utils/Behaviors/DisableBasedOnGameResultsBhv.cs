using Assets.Code.Campaign;
using Assets.Code.Game.Events;
using Assets.Code.Map;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    // This behavior deactivates its gameobject based on the result of the last game. if that game was
    // a loss, it could unactivate the behavior, if it was a win, it could stay active.
    public class DisableBasedOnGameResultsBhv : MonoBehaviour
    {
        [SerializeField]
        private bool m_showOnVictory = true;

        private void Awake()
        {
            DeactivateIfIncorrectGameResult();
        }

        private void Start()
        {
            DeactivateIfIncorrectGameResult();
        }

        private void Update()
        {
            DeactivateIfIncorrectGameResult();
        }

        /// <summary>
        /// Shows the object only when the last run's victory flag equals m_showOnVictory, once the
        /// map is playable.
        /// </summary>
        private void DeactivateIfIncorrectGameResult()
        {
            bool activateGO = true;

            // Outside a playable map the object is forced active.
            if (gameObject.activeSelf && MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsPlayable())
            {

                // Becoming inactive stops Update, so a later result change is not picked up here.
                activateGO = m_showOnVictory == CampaignBhv.Instance.LastRunScore.GetIsVictory();
            }

            gameObject.SetActive(activateGO);
        }
    }
}
