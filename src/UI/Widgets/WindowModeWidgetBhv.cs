/*
 * Options widget that shows and changes the window mode through a three-entry dropdown. Its
 * indices map to exclusive fullscreen, fullscreen window and windowed. On enable it selects the
 * entry matching Screen.fullScreenMode and localizes the labels. When the selection changes to a
 * different mode, it applies that mode, choosing the nearest listed resolution for fullscreen
 * modes, and raises resolution and window mode events.
 */
using System;
using Assets.Code.Audio;
using Assets.Code.Locale;
using Assets.Code.Rendering;
using Assets.Code.Utils;
using RedExternal;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public class WindowModeWidgetBhv : UiScreenWidgetBhv
	{
		/// <summary>
		/// These indices must match the dropdown's option order, and the options list needs at
		/// least three entries.
		/// </summary>
		private const int EXCLUSIVE_FULLSCREEN_INDEX = 0;
		private const int FULLSCREEN_WINDOW_INDEX = 1;
		private const int WINDOW_INDEX = 2;
		[SerializeField]
		private TMP_Dropdown m_dropdown;

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_dropdown != null)
			{
				FullScreenMode fullScreenMode = Screen.fullScreenMode;
				if (fullScreenMode == FullScreenMode.ExclusiveFullScreen)
				{
					m_dropdown.value = EXCLUSIVE_FULLSCREEN_INDEX;
				}
				else if (fullScreenMode == FullScreenMode.FullScreenWindow)
				{
					m_dropdown.value = FULLSCREEN_WINDOW_INDEX;
				}
				else
				{
					// Any other mode, such as MaximizedWindow, is shown as the window entry.
					m_dropdown.value = WINDOW_INDEX;
				}
				// The labels are rewritten on every enable, after the value has been set.
				m_dropdown.options[EXCLUSIVE_FULLSCREEN_INDEX].text = Singleton<Localization>.Instance.GetString("options_window_mode_exclusive_fullscreen");
				m_dropdown.options[FULLSCREEN_WINDOW_INDEX].text = Singleton<Localization>.Instance.GetString("options_window_mode_fullscreen");
				m_dropdown.options[WINDOW_INDEX].text = Singleton<Localization>.Instance.GetString("options_window_mode_window");
			}
		}

		private void SetWindowMode(FullScreenMode mode)
		{
			RedDebug.Log(TextBasedEditorPrefsBaseType.UI_TAG, $"Setting window mode to {mode}.", base.gameObject);

			int bestIndex = 0;
			int bestWidthDiff = 536870911;
			int bestHeightDiff = 536870911;
			Resolution[] resolutions = Screen.resolutions;
			// Windowed mode keeps the current size. Fullscreen modes do the same when no
			// resolutions are listed.
			if (mode == FullScreenMode.Windowed || resolutions.Length == 0)
			{
				Screen.SetResolution(Screen.width, Screen.height, mode);
			}
			else
			{
				bool resolutionChanged = false;
				// An exact match ends the search. Otherwise the entry with the smallest summed
				// width and height difference wins, and the strict comparison keeps the earlier
				// entry on ties. For example, at 1366x768, 1280x720 scores 86+48=134 and 1920x1080
				// scores 554+312=866, so 1280x720 is chosen.
				for (int i = 0; i < resolutions.Length; i++)
				{
					if (Screen.width == resolutions[i].width && Screen.height == resolutions[i].height)
					{
						bestIndex = i;
						break;
					}
					int heightDiff = System.Math.Abs(Screen.height - resolutions[i].height);
					int widthDiff = System.Math.Abs(Screen.width - resolutions[i].width);
					if (heightDiff + widthDiff < bestHeightDiff + bestWidthDiff)
					{
						bestIndex = i;
						bestHeightDiff = heightDiff;
						bestWidthDiff = widthDiff;
					}
				}

				// The resolution event fires only when the chosen entry differs from the current
				// size, and it fires after SetResolution.
				if (resolutions[bestIndex].width != Screen.width || resolutions[bestIndex].height != Screen.height)
				{
					resolutionChanged = true;
				}
				Screen.SetResolution(resolutions[bestIndex].width, resolutions[bestIndex].height, mode);
				if (resolutionChanged)
				{
					EventResolutionChanged.Trigger(resolutions[bestIndex].width, resolutions[bestIndex].height);
				}
			}
			// The mode event fires in both branches.
			EventWindowModeChanged.Trigger(mode);

		}

		public void OnDropdownValueChanged(int index)
		{
			FullScreenMode currentMode = Screen.fullScreenMode;
			FullScreenMode selectedMode = FullScreenMode.Windowed;
			if (index == EXCLUSIVE_FULLSCREEN_INDEX)
			{
				selectedMode = FullScreenMode.ExclusiveFullScreen;
			}
			else if (index == FULLSCREEN_WINDOW_INDEX)
			{
				selectedMode = FullScreenMode.FullScreenWindow;
			}
			else
			{
				selectedMode = FullScreenMode.Windowed;
			}
			// Re-selecting the current mode skips SetWindowMode, so no events are raised.
			if (currentMode != selectedMode)
			{
				SetWindowMode(selectedMode);
			}
			// The click sound plays only once the widget reports IsStarted.
			if (IsStarted)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
			}
		}
	}
}
