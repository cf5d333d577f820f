/*
 * Shows a data-context texture on the sibling RawImage and falls back to the texture the RawImage
 * held when it was first enabled.
 */
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(RawImage))]
    public class UIDisplayRawImage : UiDisplayDataContextElement
    {
        private RawImage m_rawImage;
        private Texture2D m_startingImage;

        protected override void OnEnable( )
        {
            if(m_rawImage == null )
            { 
                m_rawImage = GetComponent<RawImage>();
            }

            // Captured once, before base.OnEnable registers listeners. When the authored texture
            // is not a Texture2D, the `as` cast gives null, so the capture is retried on the next
            // enable.
            if (m_startingImage == null)
            {
                m_startingImage = m_rawImage.texture as Texture2D;
            }
            
            base.OnEnable();
        }

        protected override void OnChange( IReadDataContextValue value )
        {
            if (value.Texture2DValue == null)
            {
                m_rawImage.texture = m_startingImage;
            }
            else
            {
                m_rawImage.texture = value.Texture2DValue;
            }
        }
    }
}
