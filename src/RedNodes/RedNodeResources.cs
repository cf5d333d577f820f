/*
 * Supplies the textures and GUI styles used to draw node graphs. Each texture property asks
 * TextureCache for its file on every access. The styles object is built on first access and then
 * shared. Several styles in Styles are copies of others made with the GUIStyle copy constructor,
 * so each base style has to be configured before the copies that depend on it are made.
 */
using UnityEngine;
using Assets.Code.Utils;

namespace Assets.Code.RedNodes {
	public static class RedNodeResources {
		private static Styles s_styles;

		public static Texture2D nodeBodyTex {
			get { return TextureCache.GetTexture("xnode_node.png", true); }
		}

		public static Texture2D nodeHighlightTex {
			get { return TextureCache.GetTexture("xnode_node_highlight.png", true); }
		}

		public static Texture2D nodePortTex {
			get { return TextureCache.GetTexture("xnode_dot_outer.png", true); }
		}

		public static Texture2D squircleAreaText {
			get { return TextureCache.GetTexture("editor_squircle_area.png", true); }
		}

		public static  Texture2D solidBackground {
			get { return TextureCache.GetTexture("editor_white_square.png", true); }
		}

		public static Styles styles {
			get {
				// The first access builds and caches the Styles instance; later accesses return
				// the cached one.
				if (s_styles == null) return s_styles = new Styles();
				else return s_styles;
			}
		}

		public class Styles {
			public GUIStyle m_headerLabelStyle;
			public GUIStyle m_bodyLabelStyle;
			public GUIStyle m_nodeBodyStyle;
			public GUIStyle m_nodeHeaderStyle;
			public GUIStyle m_nodeHighlightStyle;
			public GUIStyle m_PortLabelStyle;
			public GUIStyle m_bodyConditionBlockStyle;
			public GUIStyle m_bodyConditionLabelStyle;
			public GUIStyle m_commentLabelStyle;
			public GUIStyle m_nodeBoxTextStyle;
			public GUIStyle m_nodeBodyYellowTextStyle;
			public GUIStyle m_nodeBodyGreenTextStyle;
			public GUIStyle m_headerErrorMessageStyle;

			public Styles() {
				m_bodyLabelStyle = new GUIStyle();
				m_bodyLabelStyle.normal.textColor = Color.black;
				m_bodyConditionBlockStyle = new GUIStyle();
				// The border keeps an 8-pixel frame of the squircle texture unscaled on every
				// side, so its rounded corners survive when the block is stretched.
				m_bodyConditionBlockStyle.border = new RectOffset(8, 8, 8, 8);
				m_bodyConditionBlockStyle.normal.background = squircleAreaText;
				m_bodyConditionLabelStyle = new GUIStyle();
				m_bodyConditionLabelStyle.normal.textColor = Color.white;
				// Copied from the body label after its text color was set, then overridden to
				// white and centered; moving this above the body label setup would copy an
				// unconfigured style.
				m_commentLabelStyle = new GUIStyle(m_bodyLabelStyle);
				m_commentLabelStyle.normal.textColor = Color.white;
				m_commentLabelStyle.alignment = TextAnchor.MiddleCenter;
				m_nodeBodyStyle = new GUIStyle();
				m_nodeBodyStyle.normal.textColor = Color.black;
				// A 32-pixel unscaled border on each side keeps the node body's corners intact;
				// the padding that follows is 16 left and right, 4 top and 16 bottom.
				m_nodeBodyStyle.border = new RectOffset(32, 32, 32, 32);
				m_nodeBodyStyle.padding = new RectOffset(16, 16, 4, 16);
				m_headerLabelStyle = new GUIStyle();
				m_headerLabelStyle.alignment = TextAnchor.LowerCenter;
				m_headerLabelStyle.fontStyle = FontStyle.Bold;
				m_headerLabelStyle.normal.textColor = Color.white;
				m_nodeHeaderStyle = new GUIStyle();
				m_nodeHeaderStyle.padding = new RectOffset(16, 16, 10, 0);
				m_nodeHighlightStyle = new GUIStyle();
				m_nodeHighlightStyle.normal.background = nodeHighlightTex;
				m_nodeHighlightStyle.border = new RectOffset(32, 32, 32, 32);
				m_nodeHighlightStyle.padding = new RectOffset(32, 32, 32, 32);
				m_PortLabelStyle = new GUIStyle();
				m_PortLabelStyle.alignment = TextAnchor.MiddleRight;
				m_nodeBoxTextStyle = new GUIStyle();
				m_nodeBoxTextStyle.alignment = TextAnchor.UpperCenter;
				m_nodeBoxTextStyle.fontStyle = FontStyle.Bold;
				m_nodeBoxTextStyle.normal.background = solidBackground;
				// The yellow and green variants inherit everything from the black body label and
				// change only the text color.
				m_nodeBodyYellowTextStyle = new GUIStyle(m_bodyLabelStyle);
				m_nodeBodyYellowTextStyle.normal.textColor = Color.yellow;
				m_nodeBodyGreenTextStyle = new GUIStyle(m_bodyLabelStyle);
				m_nodeBodyGreenTextStyle.normal.textColor = Color.green;
				// Inherits the header label's lower-center alignment and bold font, then becomes
				// yellow at size 16.
				m_headerErrorMessageStyle = new GUIStyle(m_headerLabelStyle);
				m_headerErrorMessageStyle.normal.textColor = Color.yellow;
				m_headerErrorMessageStyle.fontSize = 16;
			}
		}
	}
}
