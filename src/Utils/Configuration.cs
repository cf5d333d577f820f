namespace Assets.Code.Utils
{
    /// <summary>
    /// Constants are copied into the code that uses them at compile time, so a change needs a
    /// rebuild.
    /// </summary>
    public static class Configuration
    {
        // change this in your local copy when building a playtest
        // This disable's debugging features for the playtest build - cheat menu / save inspector / debug ai- .
        public const bool IS_PLAYTEST = false;
    }
}
