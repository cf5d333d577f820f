/*
 * Handle returned by a lighting push; Release pops the container's latest entry from the stack it
 * was pushed onto. If the same container was pushed twice, each Release removes one entry, newest
 * first, and once none are left, Release does nothing.
 */
using Assets.Code.Game;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    public class EnvironmentLightReleaseable : IReleaseable
    {
        #region Fields
        private EnvironmentEffectsStackBhv m_environmentEffectsStackBhv;
        private IEnvironmentEffectContainer m_container;
        #endregion
        #region Constructor

        public EnvironmentLightReleaseable(EnvironmentEffectsStackBhv environmentEffectsStackBhv, IEnvironmentEffectContainer container)
        {
            m_environmentEffectsStackBhv = environmentEffectsStackBhv;
            m_container = container;
        }
        #endregion
        #region Methods

        public void Release()
        {
            m_environmentEffectsStackBhv.PopLightingData(m_container);
        }
        #endregion
    }
}
