/*
 * Shows a tooltip whose text comes from a localization key. The text is looked up again when
 * language fallbacks are set, when the active input device changes, or when SetLocKey replaces the
 * key. Start schedules the first lookup for after start and after the main installer is ready,
 * then subscribes to both events, which OnDestroy unsubscribes. In lazy mode, only non-empty text
 * is pushed, and hover does the showing steps itself.
 */
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI.Tooltips
{
	public class LocalizedTextTooltipBhv : TooltipUiBhv
	{
		[Header("Localized Text Tooltip"), SerializeField]
		private string m_locKey;

		private string m_text;

		public string Text
		{
			get { return m_text; }
		}

		protected override void Start()
		{
			base.Start();
			AddPostStartCallback(() =>
			{
				Globals.RegisterPostInstallerCallback<IMainInstaller>(SetTooltipString);
			});

			// These two subscriptions must stay paired with the removals in OnDestroy.
			EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
			EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
			EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
		}

		private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
		{
			SetTooltipString();
		}

		private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			SetTooltipString();
		}

		private void SetTooltipString()
		{
			bool shouldPushText = false;
			m_text = Singleton<Localization>.Instance.GetString(m_locKey, true);
			// Without lazy init the text is always pushed, even when empty; with lazy init only
			// non-empty text is pushed. In both cases the canvas must already have a panel for
			// this tooltip.
			shouldPushText = ((!m_lazyInit) ? true : (!m_text.IsNullOrEmpty()));
			if (shouldPushText && SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.HasTooltipPanel(this))
			{
				SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
			}
		}

		public override void OnHoverStarted()
		{
			if (string.IsNullOrEmpty(m_text))
			{
				return;
			}

			// Lazy mode does the showing itself, and only while interactable: it makes the tooltip
			// visible, pushes the text, plays the hover sound if one is set, and positions the
			// tooltip.
			if (m_lazyInit)
			{
				if (m_Interactable)
				{
					IsVisible = true;
					SingletonMonoBehaviour<TooltipCanvasUiBhv>.Instance.SetTooltipText(this, m_text);
					if (!HoverAudioEventRef.IsNull)
					{
						SingletonMonoBehaviour<AudioMgr>.Instance.Play(HoverAudioEventRef);
					}

					UpdateDisplayPosition();
				}
			}
			else
			{
				base.OnHoverStarted();
			}
		}

		/// <summary>
		/// The new key is looked up at once, and the event handlers use it from then on.
		/// </summary>
		public void SetLocKey(string locKey)
		{
			m_locKey = locKey;
			SetTooltipString();
		}
	}
}
