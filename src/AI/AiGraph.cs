/*
 * Defines the AI node graph type, adding a serialized localized title field.
 */
using Assets.Code.Locale;
using Assets.Code.RedNodes;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.AI
{
    public class AiGraph : RedNodeGraph
    {
        [SerializeField] LocalizedString m_Title;
    }
}
