/*
 * How a cinematic changes the game mode: not at all, with a revert, or without one.
 */
namespace Assets.Code.Video
{
    public enum CinematicGameModeChangeType
    {
        NO_GAME_MODE_CHANGE,
        GAME_MODE_CHANGE_WITH_REVERT,
        GAME_MODE_CHANGE_WITHOUT_REVERT,
    }
}
