/*
 * Holds a coach's steering and top-speed tuning. It can be built as a scaled copy of another set
 * of values.
 */
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [System.Serializable]
    public class MovementVariables
    {
        /// <summary>
        /// Keeps the field initializer defaults.
        /// </summary>
        public MovementVariables()
        {
        
        }

        public MovementVariables(MovementVariables baseVars, float sensitivity)
        {
            Overwrite(baseVars, sensitivity);
        }
        
        [SerializeField] private float m_turnAccel = 50f;
        [SerializeField] private float m_turnMaxSpd = 120f;
        [SerializeField] private float m_turnFriction = 120f;
        [SerializeField] private float m_maxSpd = 11f;
        

        public float TurnAccel => m_turnAccel;
        public float TurnMaxSpd => m_turnMaxSpd;
        public float TurnFriction => m_turnFriction;
        public float MaxSpd => m_maxSpd;

        /// <summary>
        /// Turn values are scaled by sensitivity, but max speed is copied unchanged. For example,
        /// sensitivity 0.5 on the defaults gives accel 25, turn max 60, friction 60 and max speed
        /// 11.
        /// </summary>
        public void Overwrite(MovementVariables baseVars, float sensitivity)
        {
            m_turnAccel = sensitivity * baseVars.m_turnAccel;
            m_turnMaxSpd = sensitivity * baseVars.m_turnMaxSpd;
            m_turnFriction = sensitivity * baseVars.m_turnFriction;
            m_maxSpd = baseVars.m_maxSpd;
        }
    }
}
