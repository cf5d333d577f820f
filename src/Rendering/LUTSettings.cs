using System;
using UnityEngine;

namespace Assets.Code.Rendering
{
    /// <summary>
    /// Settings of the LUT pass: how much the current LUT contributes to the final image.
    /// </summary>
    [Serializable]
    public class LUTSettings
    {
        [Range(0.0f, 1.0f)]
        public float m_Contribution = 1.0f;
    }
}
