/*
 * Torch asset pairing item ids with idle and equipped effect prefabs and an HDR rain tint. An
 * empty id list marks the default torch.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    [CreateAssetMenu(fileName = "Torch", menuName = "Ashgrove/Resources/Torch")]
    public class ResourceTorch : ScriptableObject
    {
        [SerializeField] public List<string> m_TorchItemIds = null;
        [SerializeField] public GameObject m_TorchVfxPrefabIdle = null;
        [SerializeField] public GameObject m_TorchVfxPrefabEquipped = null;
        [SerializeField, ColorUsage(true, true)] public Color m_TorchLitRainColor;
    }
}
