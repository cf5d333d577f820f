/*
 * Property attribute holding a maximum count and a required tag; the field initializer of 10 is
 * always replaced by the constructor argument.
 */
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{

    public class SearchableActorDataClassAttribute: PropertyAttribute
    {
        public readonly int m_maxCount = 10;
        public readonly string m_requiredTag;

        public SearchableActorDataClassAttribute(int maxCount,string requiredTag)
        {
            m_maxCount = maxCount;
            m_requiredTag = requiredTag;
        }
    }
}
