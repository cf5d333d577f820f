/*
 * Lists the kinds of actor timeline, each tagged with an EnumIndex name. The extension methods
 * report whether a timeline supports recovery and at which frame recovery is expected.
 */
using Assets.Code.Utils.Attributes;
using UnityEngine;

namespace Assets.Code.Actor
{
    public enum ActorTimelineTypes
    {

        [EnumIndex("SKILL")]
        Skill,

        [EnumIndex("SKILL_RIPOSTE")]
        Skill_Riposte,

        [EnumIndex("SKILL_ACT_OUT")]
        Skill_ActOut,

        [EnumIndex("SPAWN")]
        Spawn,

        [EnumIndex("DEATH")]
        Death
    }

    public static class ActorTimelineTypesExtensions
    {
        /// <summary>
        /// The three skill timelines support recovery and spawn and death do not. An unlisted value
        /// logs an error and returns false.
        /// </summary>
        public static bool DoesSupportRecovery(this ActorTimelineTypes timelineType)
        {
            switch (timelineType)
            {
                case ActorTimelineTypes.Skill:
                case ActorTimelineTypes.Skill_Riposte:
                case ActorTimelineTypes.Skill_ActOut:
                    return true;

                case ActorTimelineTypes.Spawn:
                case ActorTimelineTypes.Death:
                    return false;

                default:
                    Debug.LogError($"Unknown {nameof(DoesSupportRecovery)} value for type: {timelineType}");
                    return false;
            }
        }
        
        /// <summary>
        /// Returns a fixed frame for each skill timeline (62, 35 or 72) and NaN for spawn, death or
        /// an unknown type. NaN compares unequal to everything, including itself, so callers must
        /// test for it with double.IsNaN rather than ==.
        /// </summary>
        public static double GetExpectedRecoveryFrame(this ActorTimelineTypes timelineType)
        {
            switch (timelineType)
            {
                case ActorTimelineTypes.Skill:
                    return 62;
                
                case ActorTimelineTypes.Skill_Riposte:
                    return 35;
                
                case ActorTimelineTypes.Skill_ActOut:
                    return 72;

                case ActorTimelineTypes.Spawn:
                case ActorTimelineTypes.Death:
                    return double.NaN;

                default:
                    Debug.LogError($"Unknown {nameof(GetExpectedRecoveryFrame)} value for type: {timelineType}");
                    return double.NaN;
            }
        }
    }
}
