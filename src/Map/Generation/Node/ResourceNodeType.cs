/*
 * Asset holding the UI sprites for a node type and whether its minimap background icon is colored
 * white.
 */
using UnityEngine;

namespace Assets.Code.Map.Generation.Node
{
    [CreateAssetMenu( menuName = "TalbeVik/Resources/NodeType")]
    public class ResourceNodeType : ScriptableObject
    {
        [Header("UI")]
        [SerializeField] public Sprite m_Icon;
        [SerializeField] public Sprite m_BackgroundIcon;
        [SerializeField] public bool m_ColorMinimapBackgroundIconWhite;
    }
}
