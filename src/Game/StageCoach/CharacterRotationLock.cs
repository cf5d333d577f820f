/*
 * Holds the input action names read for driving and the modes that driving control switches
 * between.
 */
namespace Assets.Code.Game.StageCoach
{
    public static class DrivingInputStrings
    {
        /// <summary>
        /// Acceleration is read from the action named Move, so this string must match the input
        /// action name.
        /// </summary>
        public const string INPUT_ACTION_ACCELERATION = "Move";
        public const string INPUT_ACTION_STEERING = "Steering";
    }

    public enum DrivingMode
    {
        PLAYER_INPUT,
        FORCE_STOP,
        GO_TO_TARGET,
        NO_INPUT,
    }
}
