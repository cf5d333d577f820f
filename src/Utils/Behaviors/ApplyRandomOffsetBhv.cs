/*
 * Shifts the local position once at Start by a random amount on each axis. Each amount comes from
 * that axis's serialized range, drawn from the aesthetic random stream, and the default 0 to 0
 * ranges leave an axis unchanged.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class ApplyRandomOffsetBhv : MonoBehaviour
    {
        [SerializeField]
        private Range m_xAxis = new Range(0, 0);
        [SerializeField]
        private Range m_yAxis = new Range(0, 0);
        [SerializeField]
        private Range m_zAxis = new Range(0, 0);

        private void Start()
        {
            var randomOffsetVector = new Vector3(
                m_xAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC),
                m_yAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC),
                m_zAxis.GetRandomValue(Game.RandomIdentifier.AESTHETIC)
            );
            // The offset is added to the authored local position rather than replacing it.
            transform.localPosition += randomOffsetVector;
        }
    }
}
