/*
 * Keeps Unity tag names in one place so every tag lookup uses the same spelling. Each value must
 * match a tag defined in the project, or tag checks fail.
 */
namespace Assets.Code.Game
{
    public static class CommonGameObjectTags
    {
        /// <summary>
        /// Unity's built-in default tag for objects that have no tag assigned.
        /// </summary>
        public const string TAG_UNTAGGED = "Untagged";
        public const string TAG_TEAM_LAYOUT = "TeamLayout";
        public const string TAG_ACADEMIC_CAMERA = "AcademicCamera";
        public const string TAG_STAGECOACH = "StageCoach";
        public const string TAG_NO_RESET = "NoReset";
        public const string TAG_VALLEYHEROSELECTOUTRO = "ValleyHeroSelectOutro";
        public const string TAG_MOUNTAINBODYINKFIRETRANSITION = "MountainBodyInkfireTransition";
    }
}
