namespace Assets.Code.Audio
{
    /// <summary>
    /// Concurrency caps for AudioMgr.Play, cast to int by the callers.
    /// </summary>
    public enum AudioPrioComponent
    {
        Any = 8
    }
}
