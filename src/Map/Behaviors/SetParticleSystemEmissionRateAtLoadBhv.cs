/*
 * Enables or disables this object's particle emission depending on whether the last visited biome
 * row is below a transition row. The check runs once at Start and again each time the DRIVING game
 * mode begins entering; any other mode is ignored.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    [RequireComponent(typeof(ParticleSystem))]
    public class SetParticleSystemEmissionRateAtLoadBhv : MonoBehaviour, IGameModeEnterStart
    {
        [SerializeField]
        private int m_transitionRowIndex = 1;
        [SerializeField]
        private bool m_shouldBeEnabledUntilRow = true;

        #region IGameModeEnterStart

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                Refresh();
            }
        }

        #endregion //IGameModeEnterStart

        private void Start()
        {
            Refresh();
        }

        private void Refresh()
        {
            // Does nothing when no map manager exists or the map is not playable, which leaves
            // emission as it was.
            if (!MapMgrBhv.HasInstance(false) || !MapMgrBhv.Instance.IsPlayable())
            {
                return;
            }

            var emissionModule = GetComponent<ParticleSystem>().emission;
            // Example: transition row 1 and enabled-until-row true give emission on at row 0 and
            // off at row 1 or later.
            if (MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex() < m_transitionRowIndex)
            {
                emissionModule.enabled = m_shouldBeEnabledUntilRow;
            }
            else
            {
                emissionModule.enabled = !m_shouldBeEnabledUntilRow;
            }
        }
    }
}
