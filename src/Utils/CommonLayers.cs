using UnityEngine;

namespace Assets.Code.Utils
{
    /// <summary>
    /// Layer indices are looked up once and then kept for the rest of the session.
    /// </summary>
    public static class CommonLayers
    {
        /// <summary>
        /// Used for GetMask and NameToLayer. Returns a layer index.
        /// </summary>
        /// <remarks>
        /// Computes/Caches the value on first call to NameToLayer.
        /// </remarks>
        public static int CharacterInteractionLayerIndex
        {
            get { return GetIndexForLayer(CHARACTER_INTERACTION_LAYER_NAME, ref m_CharacterInteractionLayerIndex); }
        }
        
        /// <summary>
        /// Used for GetMask and NameToLayer. Returns a layer index.
        /// </summary>
        /// <remarks>
        /// Computes/Caches the value on first call to NameToLayer.
        /// </remarks>
        public static int CharactersLayerIndex
        {
            get { return GetIndexForLayer(CHARACTERS_LAYER_NAME, ref m_CharactersLayerIndex); }
        }


        #region Helpers

        private static int GetIndexForLayer(string layerName, ref int cachedIndex)
        {
            // NameToLayer returns -1 for a layer that is not defined, so a missing layer is looked
            // up again on every access instead of being cached.
            if (cachedIndex == INVALID_LAYER_ID)
            {
                cachedIndex = LayerMask.NameToLayer(layerName);
            }

            return cachedIndex;
        }


        #endregion

        #region Constants

        private const string CHARACTER_INTERACTION_LAYER_NAME = "CharacterInteraction";
        private const string CHARACTERS_LAYER_NAME = "Characters";
        /// <summary>
        /// This sentinel has to match NameToLayer's not-found result, which lets a failed lookup be
        /// retried.
        /// </summary>
        private const int INVALID_LAYER_ID = -1;
        #endregion

        #region Member Data

        private static int m_CharacterInteractionLayerIndex = INVALID_LAYER_ID;
        private static int m_CharactersLayerIndex = INVALID_LAYER_ID;
        #endregion

    }
}
