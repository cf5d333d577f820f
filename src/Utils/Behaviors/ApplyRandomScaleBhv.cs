/*
 * Overwrites the local scale once at Start with random values for each axis, drawn from serialized
 * ranges on the aesthetic random stream; the default 1 to 1 ranges give unit scale.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class ApplyRandomScaleBhv : MonoBehaviour
    {
        [SerializeField]
        private Range m_xAxis = new Range(1, 1);
        [SerializeField]
        private Range m_yAxis = new Range(1, 1);
        [SerializeField]
        private Range m_zAxis = new Range(1, 1);

        private void Start()
        {
            var randomScaleVector = new Vector3(
                m_xAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC),
                m_yAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC),
                m_zAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC)
            );
            // Replaces the authored scale outright, so a range of 2 to 2 on one axis gives exactly
            // 2 there whatever the scene had.
            transform.localScale = randomScaleVector;
        }
    }
}
