/*
 * Signal asset that stores a sprite reference, a bone path and a performer flag for a pop icon,
 * set in the inspector and exposed through read-only properties.
 */
using Assets.Code.Combat.Signals;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI.Combat;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Assets.Code.UI.Signals
{
    [CreateAssetMenu(fileName = "PopIconSignalAsset",
                   menuName = "Game Studio/Signals/Pop Icon")]
    public class PopIconSignalAsset : ActorPresentationSignalAsset
    {
        #region Access Variables		
		[SerializeField] private AssetReferenceSprite m_SpriteReference;
		[SerializeField] private string m_BonePath;
		[SerializeField] private bool m_OnPerformer;

        /// <summary>
        /// Getters only: the values come from the serialized asset.
        /// </summary>
        public AssetReferenceSprite SpriteReference { get => m_SpriteReference; }
        public string BonePath { get => m_BonePath; }
        public bool OnPerformer { get => m_OnPerformer; }
        #endregion
    }
}
