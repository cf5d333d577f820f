/*
 * Output size presets whose values count up from 0 in declaration order.
 */
namespace Assets.Code.Rendering
{
    public enum Aspect
    {
        /// <summary>
        /// Only x256 and x512 carry a single number; every later member is named width by height.
        /// </summary>
        x256,
        x512,
        x426x240,
        x640x360,
        x960x540,
        x1024x576,
        x1152x648,
        x1280x720,
        x1366x768,
        x1600x900,
        x1920x1080,
        x2560x1440,
        x3840x2160
    }
}
