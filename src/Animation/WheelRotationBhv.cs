using Assets.Code.Math;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class WheelRotationBhv :
        MonoBehaviour
    {
        /// <summary>
        /// Half the renderer's world-space X extent, read once in Start, so later scaling of the
        /// wheel is not picked up.
        /// </summary>
        float m_wheelRadius;
        GameObject m_carriageGObj;

        // Used to be 2π / numRot, but due to the wheel-diameter
        // being off by a constant factor, I couldn't find it. 
        public float m_magicWheelRotNum = 0.35f; 

        Vector3 m_rotationAxis, m_lastPos;

        // Start is called before the first frame update
        void Start()
        {
            // This assumes that the wheel is locally rotated
            // on the X-axis by 90 degrees, which should be the case so far.
            m_wheelRadius = 
                gameObject.GetComponent<Renderer>().bounds.size.x / 2;

            m_rotationAxis = 
                new Vector3(1, 0, 0);
                
            m_lastPos = transform.position;
        }

        void Update()
        {
            var pos = transform.position;

            // Only the distance is used, so reversing the carriage still turns the wheel forward.
            var distSinceLastRot = 
                Vector3Utils.Distance(pos, m_lastPos);

            var arcRot = 
                GeometryUtils.GetRotationFromArcLength(m_wheelRadius, distSinceLastRot);

            // Dividing by the factor scales the turn up: with 0.35, an arc rotation of 7 becomes
            // 20. A value of zero divides by zero.
            var magicRot = arcRot / m_magicWheelRotNum;

            transform.Rotate(m_rotationAxis, magicRot);

            // Stored every frame so each step turns the wheel only by the distance moved since the
            // previous frame.
            m_lastPos = pos;
        }
    }
}
