/*
 * Fills a dropdown with every InputDeviceHandlingType instance, labelled through localization
 * tokens, and preselects the one stored in game options. When the player picks a different entry,
 * it saves the choice and may switch the active input device. Init runs on every screen open and
 * builds m_handlingTypes. OnSelectionChanged and GetSelectedInputDeviceHandlingType index into
 * that list, so they depend on Init having run first. On consoles the game object is deactivated,
 * but Init still runs.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Options;
using Assets.Code.Platform;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Code.UI.Widgets
{
	public class InputDeviceHandlingWidgetBhv : UiScreenWidgetBhv
	{
		[SerializeField] private TMP_Dropdown m_dropdown;

		/// <summary>
		/// Kept in the same order as the dropdown options, so dropdown index i maps to
		/// m_handlingTypes[i].
		/// </summary>
		private IReadOnlyList<InputDeviceHandlingType> m_handlingTypes;
		protected override void Awake()
		{
			base.Awake();
		}

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();

			if (PlatformMgr.Instance.IsConsole)
			{
				gameObject.SetActive(false);
			}
			
			Init();
		}

		public void Init()
		{
			m_dropdown.ClearOptions();

			m_handlingTypes = CustomEnum<InputDeviceHandlingType>.GetInstances();

			InputDeviceHandlingType optionsValue = OptionsGame.Instance.InputDeviceHandlingType;

			int indexCurrent = 0;

			for (int i = 0; i < m_handlingTypes.Count; i++)
			{
				InputDeviceHandlingType handlingType = m_handlingTypes[i];

				string handlingTypeStr = handlingType.ToString().ToLowerInvariant();
				// The token comes from the lower-cased name, e.g. a type printing as "Both" looks
				// up "input_device_handling_both".
				string token = "input_device_handling_" + handlingTypeStr;
				string displayStr = Localization.Instance.GetString(token);
					
				m_dropdown.options.Add(new TMP_Dropdown.OptionData(displayStr));
				
				// Matching is by identity; if no instance matches the stored option, index 0 stays
				// preselected.
				if (ReferenceEquals(handlingType, optionsValue))
				{
					indexCurrent = i;
				}
			}

			// Setting the value without notify keeps the initial preselection from calling
			// OnSelectionChanged and re-saving the options.
			m_dropdown.SetValueWithoutNotify(indexCurrent);
			m_dropdown.RefreshShownValue();
		}
		
		public void OnSelectionChanged(int index)
		{
			if (index < 0 || index >= m_handlingTypes.Count)
			{
				Debug.LogError($"Invalid dropdown index {index} for input device handling types (count: {m_handlingTypes.Count}).", gameObject);
				return;
			}
			
			InputDeviceHandlingType selectedType = m_handlingTypes[index];
			AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);

			InputDeviceHandlingType currentType = OptionsGame.Instance.InputDeviceHandlingType;
			if (!ReferenceEquals(currentType, selectedType))
			{
				OptionsGame.Instance.InputDeviceHandlingType = selectedType;
				OptionsGame.SaveToJson();
				
				// At most one event fires. Losing keyboard support switches to controller;
				// otherwise losing gamepad support switches to mouse and keyboard. If neither is
				// lost, no event fires.
				if (currentType.m_allowsKeyboard && !selectedType.m_allowsKeyboard)
				{
					EventActiveInputDeviceChanged.Trigger(InputSystemBhv.InputDevice.CONTROLLER);
				}
				else if (currentType.m_allowsGamepad && !selectedType.m_allowsGamepad)
				{
					EventActiveInputDeviceChanged.Trigger(InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);
				}
			}
		}

		public InputDeviceHandlingType GetSelectedInputDeviceHandlingType()
		{
			// There is no bounds check, so this relies on the dropdown value lying within the list
			// Init built.
			return m_handlingTypes[m_dropdown.value];
		}
	}
}
