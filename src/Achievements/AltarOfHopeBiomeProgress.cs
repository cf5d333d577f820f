/*
 * Serializable pairing of a biome name with a float parameter.
 */
using Assets.Code.Data;
using System;

namespace Assets.Code.Achievements
{
    [Serializable]
    public class AltarOfHopeBiomeProgress
    {
        public string m_biomeName;

        public ScriptableFloatParameter m_progressParam;
    }
}
