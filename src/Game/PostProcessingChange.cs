/*
 * Serializable pairing of an on/off flag with a post-processing effect, exposed read-only through
 * properties.
 */
using System;
using UnityEngine;

namespace Assets.Code.Game
{
    [Serializable]
    public class PostProcessingChange
    {
        [SerializeField] private bool m_Active;
        public bool Active => m_Active;
        [SerializeField] private PostProcessingEffect m_Effect;
        public PostProcessingEffect Effect => m_Effect;
    }
}
