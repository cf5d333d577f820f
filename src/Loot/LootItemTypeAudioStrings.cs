namespace Assets.Code.Loot
{
    /// <summary>
    /// Loot audio categories of item types; each one fills the {id} of the FMOD path
    /// "event:/ui/rewards/take_{id}_{material}".
    /// </summary>
    public static class LootItemTypeAudioStrings
    {
        public const string CURRENCY = "currency";
        public const string CONSUMABLE = "consumable";
    }
}
