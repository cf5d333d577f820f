/*
 * Pooled icon graphic that loads an addressable sprite asynchronously and keeps its image hidden
 * until the sprite is ready. Once loaded, the image is sized to the sprite's texture rectangle.
 * Populate starts the load, and OnRecycle releases the loaded asset and clears the override so a
 * reused instance starts blank.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class PopIconInstanceBhv : PopGraphicBase
    {
        [SerializeField] private Image m_Image;
        [SerializeField] private float m_SpriteScaleMultiplier = 1f; 
        
        private AssetReferenceSprite m_ReferenceSprite;

        public override void OnRecycle()
        {
            base.OnRecycle();
            m_ReferenceSprite?.ReleaseAsset();
            m_Image.overrideSprite = null;
            m_ReferenceSprite = null;
        }

        public void Populate(AssetReferenceSprite spriteReference)
        {
            m_Image.enabled = false;
            StartCoroutine(LoadSprite(spriteReference));
        }

        private IEnumerator LoadSprite(AssetReferenceSprite spriteReference)
        {
            // An invalid key ends the coroutine with the image still disabled, so nothing is
            // shown.
            if (!spriteReference.RuntimeKeyIsValid())
                yield break;

            Sprite sprite = null;
            
            if (sprite == null)
            {
                // The reference is stored before loading so that OnRecycle can release it.
                m_ReferenceSprite = spriteReference;
                var asyncOp = m_ReferenceSprite.LoadAssetAsync();
                
                if (!asyncOp.IsDone)
                {
                    yield return asyncOp;
                }

                if (asyncOp.Status != AsyncOperationStatus.Succeeded)
                {
                    Debug.LogError($"Could not load sprite reference: {spriteReference.RuntimeKey}", gameObject);
                    yield break;
                }

                sprite = asyncOp.Result;
            }

            m_Image.overrideSprite = sprite;
            // The size follows the sprite's texture pixels times m_SpriteScaleMultiplier, so a 64
            // by 32 sprite at multiplier 1.5 gets a 96 by 48 rect.
            m_Image.rectTransform.sizeDelta = sprite.textureRect.size * m_SpriteScaleMultiplier;
            m_Image.enabled = true;
        }
    }
}
