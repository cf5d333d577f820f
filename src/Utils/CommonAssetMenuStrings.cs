namespace Assets.Code.Utils
{
    public static class CommonAssetMenuStrings
    {
        /// <summary>
        /// Every directory ends in "/", so joining them gives paths such as "TalbeVik/Combat/".
        /// </summary>
        public const string TALBEVIK_DIRECTORY = "TalbeVik/";
        public const string SIGNAL_ASSET_DIRECTORY = TALBEVIK_DIRECTORY + "Signals/";
        public const string COMBAT_ASSET_DIRECTORY = TALBEVIK_DIRECTORY + "Combat/";
        public const string RESOURCES_ASSET_DIRECTORY = TALBEVIK_DIRECTORY + "Resources/";
        public const string DATA_ASSET_DIRECTORY = TALBEVIK_DIRECTORY + "Data/";

        /// <summary>
        /// A negative order places these entries before ones with the default order of 0 in the
        /// create menu.
        /// </summary>
        public const int RESOURCE_ASSET_ORDER = -10;
    }
}
