/*
 * Immutable holder of an action id and two localization keys, one for the action's name and one
 * for its map's name; values are set only through the constructor.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Code.Inputs
{
    /// <summary>
    /// Pairs the action id with its display localization keys.
    /// </summary>
    public class InputActionDisplayInfo
    {
        string m_nameLocKey = default;
        string m_mapNameLocKey = default;
        string m_actionId = default;

        public string NameLocKey
        {
            get { return m_nameLocKey; }
        }

        public string MapNameLocKey
        {
            get { return m_mapNameLocKey; }
        }

        public string ActionId
        {
            get { return m_actionId; }
        }

        /// <summary>
        /// No argument is checked, so any of the three values may be null.
        /// </summary>
        public InputActionDisplayInfo(string nameLocKey, string mapNameLocKey, string actionId)
        {
            m_nameLocKey = nameLocKey;
            m_mapNameLocKey = mapNameLocKey;
            m_actionId = actionId;
        }
    }
}
