/*
 * Whether narration is guaranteed: never, always, or the first time for a profile.
 */
namespace Assets.Code.Audio.Narration
{
    public enum GuaranteeType
    {
        None,
        Always,
        ProfileFirst
    }
}
