/*
 * Tints this object's Graphic from a bound data-context value. Strings are parsed as HTML colours,
 * colour values are applied as they are, Unset restores the starting colour, and other types log a
 * warning.
 */
using System;
using Assets.Code.Data;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.DataContext
{
    [RequireComponent(typeof(Graphic))]
    public class UiDisplayColourBhv : UiDisplayDataContextElement
    {
        private Graphic m_uiGraphic;
        private Color m_startingColour;

        protected override void OnChange(IReadDataContextValue value)
        {
            // The graphic is cached on the first change. Its colour at that moment becomes the
            // value Unset restores, so it is captured before any new colour is written.
            Graphic graphic = m_uiGraphic != null ? m_uiGraphic : GetComponent<Graphic>();

            if (m_uiGraphic == null)
            {
                m_uiGraphic = graphic;
                m_startingColour = graphic.color;
            }

            switch (value.CurrentDataType)
            {
                case DataContextValue.DataType.String:
                    // Accepts forms such as "#RRGGBB" or a colour name. On failure the error is
                    // logged and the graphic keeps its current colour.
                    if (ColorUtility.TryParseHtmlString(value.StringValue, out Color stringColor))
                    {
                        graphic.color = stringColor;
                    }
                    else
                    {
                        Debug.LogError($"Could not parse string value \"{value.StringValue}\" into colour.", gameObject);
                    }

                    break;
                case DataContextValue.DataType.Unset:
                    graphic.color = m_startingColour;
                    break;
                case DataContextValue.DataType.Colour:
                    graphic.color = value.ColorValue;
                    break;
                case DataContextValue.DataType.Bool:
                case DataContextValue.DataType.Int:
                case DataContextValue.DataType.Float:
                default:
                    RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG,
                        $"{nameof(UiDisplayColourBhv)} does not support data type \"{value.CurrentDataType}\".", gameObject);
                    break;
            }
        }
    }
}
