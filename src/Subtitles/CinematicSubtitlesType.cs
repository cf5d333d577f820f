/*
 * Subtitle cue kinds: show text, or clear it.
 */
namespace Assets.Code.Subtitles
{
    public enum CinematicSubtitlesType
    {
        Text,
        Clear,
    }
}
