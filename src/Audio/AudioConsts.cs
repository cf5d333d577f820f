namespace Assets.Code.Audio
{
    /// <summary>
    /// Values passed as the concurrency cap of AudioMgr.Play.
    /// </summary>
    public static class AudioConsts
    {
        public const int AUDIO_PRIORITY_MEDIUM = 8;
    }
}
