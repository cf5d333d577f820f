/*
 * Picks a sprite for the sibling Image by matching the value's text against a serialized list of
 * string-to-sprite entries, then sets it as the Image's overrideSprite.
 */
using System;
using Assets.Code.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(Image))]
    public class UiDisplayImageMapBhv : UiDisplayDataContextElement
    {
        private Image       m_image;
        
        [SerializeField]
        private List<StringToSpriteEntry>   m_SpriteEntries = new List<StringToSpriteEntry>();

        protected override void OnChange(IReadDataContextValue value)
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }

            Sprite  sprite = null;
            
            // Matching uses exact, case-sensitive equality with value.ToString(), and the first
            // match wins: with entries "A"→s1 and "A"→s2, the value "A" shows s1.
            string  valueInText = value.ToString();

            foreach (var entry in m_SpriteEntries)
            {
                if (entry.m_stringValue == valueInText)
                {
                    sprite = entry.m_sprite;
                    break;
                }
            }

            // If nothing matches, the override is null and the Image shows its own sprite.
            m_image.overrideSprite = sprite;
        }
        
        [Serializable]
        public class StringToSpriteEntry
        {
            [Tooltip("The string value from the key that will set this sprite")]
            public string   m_stringValue;
            
            [Tooltip("The sprite to set when this string value is true")]
            public Sprite   m_sprite;
        }
    }

}
