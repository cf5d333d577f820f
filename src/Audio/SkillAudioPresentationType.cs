/*
 * Stages of a skill that can each have their own audio.
 */
namespace Assets.Code.Audio
{
    public enum SkillAudioPresentationType
    {
        Antic,
        Use,
        Miss,
        Return
    }
}
