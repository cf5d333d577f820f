/*
 * Attribute that gives a node class the color it is drawn with and the graph types it may be used
 * in. The string constructor parses an HTML-style color with ColorUtility.
 */
using UnityEngine;

namespace Assets.Code.RedNodes.Attributes {
    public class RedNodeAttribute : System.Attribute {
        public Color  NodeColor { get; private set; }
        public RedNodeGraphType[] ValidRedNodeGraphTypes { get; private set; }

        public RedNodeAttribute(float r, float g, float b, RedNodeGraphType[] validRedNodeGraphType) {
            NodeColor = new Color(r, g, b);
            this.ValidRedNodeGraphTypes = validRedNodeGraphType;
        }

        /// <summary>
        /// params lets callers list graph types inline, as in [RedNode("#d7f542",
        /// RedNodeGraphType.STORY, RedNodeGraphType.BANTER)].
        /// </summary>
        public RedNodeAttribute(string hexColor, params RedNodeGraphType[] validRedNodeGraphType) {
            Color color;
            ColorUtility.TryParseHtmlString(hexColor, out color);
            NodeColor = color;
            this.ValidRedNodeGraphTypes = validRedNodeGraphType;
        }
    }
}
