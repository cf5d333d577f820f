/*
 * Property attribute holding the m_prefiex string and the m_drawLabel flag, both fixed at
 * construction.
 */
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public class GameConstantsAttribute : PropertyAttribute
    {
        public readonly string m_prefiex;
        public readonly bool m_drawLabel;

        public GameConstantsAttribute(string prefiex, bool drawLabel)
        {
            m_prefiex = prefiex;
            m_drawLabel = drawLabel;
        }
    }
}
