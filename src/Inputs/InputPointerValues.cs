/*
 * Read-only snapshot of the pointer: a position plus the left, right and middle button states. The
 * default value has position (0,0) and every button flag false.
 */
using UnityEngine;

namespace Assets.Code.Inputs
{
    [System.Serializable]
    public struct InputPointerValues
    {
        public readonly Vector2 m_position;
        public readonly ButtonValues m_leftButton;
        public readonly ButtonValues m_rightButton;
        public readonly ButtonValues m_middleButton;

        public InputPointerValues(Vector2 position, ButtonValues leftButton, ButtonValues rightButton, ButtonValues middleButton)
        {
            this.m_position = position;
            this.m_leftButton = leftButton;
            this.m_rightButton = rightButton;
            this.m_middleButton = middleButton;
        }

        [System.Serializable]
        public struct ButtonValues
        {
            public readonly bool m_wasPressed;
            public readonly bool m_wasReleased;
            public readonly bool m_isDown;

            public ButtonValues(bool wasPressed, bool wasReleased, bool isDown)
            {
                this.m_wasPressed = wasPressed;
                this.m_wasReleased = wasReleased;
                this.m_isDown = isDown;
            }
        }
    }
}
