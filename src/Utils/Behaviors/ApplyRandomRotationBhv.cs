/*
 * Once at Start, replaces each selected world Euler angle with a random angle drawn from the
 * aesthetic random stream and leaves unselected axes as they were.
 */
using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class ApplyRandomRotationBhv : MonoBehaviour
    {
        [SerializeField]
        private bool m_xAxis;
        [SerializeField]
        private bool m_yAxis;
        [SerializeField]
        private bool m_zAxis;

        private void Start()
        {
            var desiredRotation = transform.eulerAngles;
            if (m_xAxis)
            {
                // The random value is scaled by 360, so a value of 0.25 gives 90 degrees.
                desiredRotation.x = RandomContainer.GetValue(Game.RandomIdentifier.AESTHETIC)
                    * 360f;
            }

            if (m_yAxis)
            {
                desiredRotation.y = RandomContainer.GetValue(Game.RandomIdentifier.AESTHETIC)
                    * 360f;
            }

            if (m_zAxis)
            {
                desiredRotation.z = RandomContainer.GetValue(Game.RandomIdentifier.AESTHETIC)
                    * 360f;
            }

            // Writes all three angles back together; unselected axes are written back with the
            // values read above.
            transform.eulerAngles = desiredRotation;
        }
    }
}
