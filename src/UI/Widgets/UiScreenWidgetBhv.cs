/*
 * Base for UI screen widgets, with hooks for open start, open completed, update, close start and
 * close completed. Opening adds listeners and then announces the widget's input focus. Closing
 * announces first and then removes listeners, so listeners stay registered only between
 * OnScreenOpenStart and OnScreenCloseStart. Subclasses override the virtual properties and hooks,
 * and they should call base to keep this pairing.
 */
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Locale.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public abstract class UiScreenWidgetBhv : UiBaseBhv, IIsPresenting
	{
		public virtual bool IsReadyToPresent => true;

		public virtual bool IsBlockingScreenClose => false;

		/// <summary>
		/// The default NO_FOCUS is sent in both the opening and the closing toggle events.
		/// </summary>
		protected virtual InputSystemBhv.InputFocus ActiveFocus => InputSystemBhv.InputFocus.NO_FOCUS;

		public virtual void OnScreenOpenStart()
		{
			AddListeners();
			EventOnUiScreenWidgetToggle.Trigger(ActiveFocus, opening: true);
		}

		public virtual void OnScreenOpenCompleted()
		{
		}

		public virtual void OnScreenUpdate()
		{
		}

		public virtual void OnScreenCloseStart()
		{
			EventOnUiScreenWidgetToggle.Trigger(ActiveFocus, opening: false);
			RemoveListeners();
		}
		public virtual void OnScreenCloseCompleted()
		{
		}

		protected virtual void AddListeners()
		{
			// The listener is not one-shot. It keeps receiving repeated fallback events until
			// RemoveListeners runs.
			EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, oneShot: false, -1000);
		}

		protected virtual void RemoveListeners()
		{
			EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
		}

		/// <summary>
		/// It is empty by default, so subclasses override it to react when language fallbacks are
		/// set.
		/// </summary>
		protected virtual void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
		}

		public virtual bool IsPresenting()
		{
			return false;
		}
	}
}
