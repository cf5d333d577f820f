/*
 * Menu path constants built by joining a root path to category names.
 */
namespace Assets.Code.Utils
{
    public static class CommonComponentStrings
    {
        /// <summary>
        /// The trailing "/" makes each derived path a submenu, for example "TalbeVik/Gameplay/".
        /// </summary>
        public const string ADD_COMPONENT_PATH = "TalbeVik/";
        /// <summary>
        /// const concatenation is evaluated at compile time, so these can be used as attribute
        /// arguments; ADD_UI_COMPONENT_PATH, for example, becomes "TalbeVik/UI/".
        /// </summary>
        public const string ADD_GAMEPLAY_COMPONENT_PATH = CommonComponentStrings.ADD_COMPONENT_PATH + "Gameplay/";
        public const string ADD_PARTICLES_COMPONENT_PATH = CommonComponentStrings.ADD_COMPONENT_PATH + "Particles/";
        public const string ADD_TIMELINE_COMPONENT_PATH = ADD_COMPONENT_PATH + "Timeline/";
        public const string ADD_UI_COMPONENT_PATH = CommonComponentStrings.ADD_COMPONENT_PATH + "UI/";
        public const string ADD_UTIL_COMPONENT_PATH = CommonComponentStrings.ADD_COMPONENT_PATH + "Utils/";
    }
}
