/*
 * Drives the effect colour of the sibling Outline from a data-context value. It accepts HTML
 * colour strings or colour values and restores the authored colour when the value is unset.
 */
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.UI;

using RedExternal; 

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(Outline))]
    public class UiDisplayOutlineColourBhv : UiDisplayDataContextElement
    {
        private Outline m_Outline;
        private Color m_startingColour;
        
        protected override void OnChange(IReadDataContextValue value)
        {
            // The starting colour is read on the first change, before any data colour is written,
            // so Unset restores the colour authored on the Outline.
            if (m_Outline == null)
            {
                m_Outline = GetComponent<Outline>();
                m_startingColour = m_Outline.effectColor;
            }

            switch (value.CurrentDataType)
            {
                case DataContextValue.DataType.String:
                    // TryParseHtmlString accepts forms such as "#FF0000" or "red"; if parsing
                    // fails, an error is logged and the current colour is kept.
                    if (ColorUtility.TryParseHtmlString(value.StringValue, out Color colour))
                    {
                        m_Outline.effectColor = colour;
                    }
                    else
                    {
                        Debug.LogError($"Could not parse string value \"{value.StringValue}\" into colour.", gameObject);
                    }

                    break;

                case DataContextValue.DataType.Unset:
                    m_Outline.effectColor = m_startingColour;
                    break;
                
                case DataContextValue.DataType.Colour:
                    m_Outline.effectColor = value.ColorValue;
                    break; 

                // Any other data type only logs a warning and leaves the colour unchanged.
                default:
                    RedDebug.LogWarning( Utils.TextBasedEditorPrefsBaseType.UI_TAG, $"{"UiDisplayColourBhv"} does not support data type \"{value.CurrentDataType}\".", gameObject );
                    break;
            }
        }
    }
}
