/*
 * Shows a data-context sprite on the sibling Image, as either overrideSprite or sprite, and can
 * hide the Image when the sprite is null.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Code.Data;

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(Image))]
    [AddComponentMenu("TalbeVik/UI/UiDisplayImageBhv")]
    public class UiDisplayImageBhv : UiDisplayDataContextElement
    {
        private Image                 m_image;
        [SerializeField] private bool m_disableIfNull;
        [SerializeField] private bool m_useOverrideSprite = true;

        protected override void OnChange(IReadDataContextValue value)
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }

            // The Image is re-enabled on every change, so an image hidden for a null sprite
            // reappears once a sprite arrives.
            m_image.enabled = true;
            if (m_disableIfNull && value.SpriteValue == null)
            {
                m_image.enabled = false;
            }

            if (m_useOverrideSprite)
            {
                // When overrideSprite is null, the Image falls back to its own sprite.
                m_image.overrideSprite = value.SpriteValue;
            }
            else
            {
                m_image.sprite = value.SpriteValue;
            }
        }
    }
}
