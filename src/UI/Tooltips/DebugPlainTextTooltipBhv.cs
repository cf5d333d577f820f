using Assets.Code.UI.Canvases;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
	public class DebugPlainTextTooltipBhv : TooltipUiBhv
	{
		[Header("Debug Plain Text Tooltip"), SerializeField]
		private string m_text;

		/// <summary>
		/// Runs base Awake and then registers its text after start.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			AddPostStartCallback(() =>
			{
				SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
			});
		}

		public override void OnHoverStarted()
		{
			// An empty inspector string never opens a panel.
			if (!string.IsNullOrEmpty(m_text))
			{
				base.OnHoverStarted();
			}
		}
	}
}
