/*
 * Holds a tag list and stores the reference it is given as is.
 */
using System.Collections.Generic;

namespace Assets.Code.ActOut
{
    public class ActOutStoryParameters
    {
        public readonly IReadOnlyList<string> m_Tags;

        public ActOutStoryParameters(IReadOnlyList<string> tags)
        {
            m_Tags = tags;
        }
    }
}
