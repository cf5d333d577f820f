namespace Assets.Code.Math.Randomizer
{
    /// <summary>
    /// Three randomization schemes to choose from: dice, deck and weighed deck.
    /// </summary>
    public enum RandomizationType
    {
        DICE,
        DECK,
        WEIGHED_DECK
    }
}
