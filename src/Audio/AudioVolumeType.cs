namespace Assets.Code.Audio
{
    public enum AudioVolumeType
    {
        /// <summary>
        ///     Inherited by SFX/VO/Music and every non-attenuated sound.
        ///     This will usually be 1, but primarily exists in case it's changed to something else.
        /// </summary>
        Master,

        /// <summary>
        /// Music, SFX and VO each sit under the Master volume.
        /// </summary>
        Music,
        SFX,
        VO,
    }
}
