/*
 * Inspector-serializable pair linking an act out type to one timeline asset.
 */
using System;
using UnityEngine.Timeline;

namespace Assets.Code.ActOut.Presentation
{
    [Serializable]
    public class ActOutTypeTimelinesMap
    {
        public ActOutType m_ActOutType;
        public TimelineAsset m_TimelineAsset;
    }
}
