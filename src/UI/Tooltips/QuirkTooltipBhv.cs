/*
 * Shows a quirk's description as a tooltip, optionally with the quirk's name on the line above.
 * The text is stored in m_text, pushed to the tooltip canvas, and shown on hover only when it is
 * not empty.
 */
using Assets.Code.Actor;
using Assets.Code.Quirk;
using Assets.Code.UI.Canvases;
using Assets.Code.Utils;

namespace Assets.Code.UI.Tooltips
{
	public class QuirkTooltipBhv : TooltipUiBhv
	{
		private string m_text;

		private static string MakeTooltip(QuirkDefinition quirkDefinition, ActorDataClass actorDataClass)
		{
			return QuirkDescription.GetDescriptionString(quirkDefinition, actorDataClass);
		}

		/// <summary>
		/// Clears only the stored text, so hover shows nothing until the next Populate; the canvas
		/// is not updated.
		/// </summary>
		public void Reset()
		{
			m_text = null;
		}

		public void Populate(QuirkDefinition quirkDefinition, ActorDataClass actorDataClass, bool showQuirkName = false)
		{
			m_text = MakeTooltip(quirkDefinition, actorDataClass);
			if (showQuirkName)
			{
				string nameString = QuirkDescription.GetNameString(quirkDefinition, actorDataClass, true);
				// The name goes on the first line and the description follows below it.
				m_text = nameString + "\n" + m_text;
			}

			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		/// <summary>
		/// Without an actor class, the description is built by passing the literal "male" to
		/// GetDescriptionString.
		/// </summary>
		public void Populate(QuirkDefinition quirkDefinition)
		{
			m_text = QuirkDescription.GetDescriptionString(quirkDefinition, "male");
			SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
		}

		public override void OnHoverStarted()
		{
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
			}
		}
	}
}
