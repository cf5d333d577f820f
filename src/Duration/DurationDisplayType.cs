namespace Assets.Code.Duration
{
    /// <summary>
    /// This enum determines how to format a specific duration definition for the purpose of displaying it
    /// on a duration view, it is not meant for cooldowns or exposer/downtime callbacks. 
    /// </summary>
	public enum DurationDisplayType
	{
        /// <summary>
        /// Used only to format a duration for display, never for cooldown ticking.
        /// </summary>
        None,
        #region Cooldowns
        // Turn only displays "1 Turn"
        Turn,
        // Battle only displays on the same frame where the duration is activated, with 
        // no mechanism to tick. Otherwise could seem like it's stuck, because a battle
        // will never last beyond a single frame. Only use this to show the duration had an
        // effect or was used in a battle where a cooldown management may take place there.
        Battle,
        // Counts as "1 day", should only be used during the INN and not while outside of an INN
        Inn,
        #endregion
        // Embark only shows whether the duration is deducted from the Embark Count, but
        // must sync with the UI element that displays "Embark x/y"
        Embark
    } 
}
