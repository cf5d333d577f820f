/*
 * Holds a string debug preference together with a System.Type given at construction, edited
 * through a pooled text-entry widget. Setting, saving and clearing follow the plain string pref:
 * typed text is stored as-is, empty text clears it, and only non-null values that differ from the
 * default are written to the pref text.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsLibrarySearchableStringType : TextBasedEditorPrefsBaseType
	{
		private static float MAX_TEXT_FIELD_WIDTH = 440f;

		private static float BUTTON_WIDTH = 50f;

		private Type m_library;

		private bool m_focusSetPending;

		public readonly string m_defaultValue = "";

		private string m_value = "";

		public TextBasedEditorPrefsLibrarySearchableStringType(string name, Type library, string defaultValue, string description, string groupName, bool displaysInGame = true)
			: base(name, description, groupName, displaysInGame)
		{
			m_defaultValue = defaultValue;
			m_value = defaultValue;
			m_library = library;
		}

		public string GetValue()
		{
			return m_value;
		}

		public override string GetValueAsString()
		{
			return m_value;
		}

		public override void SetValue(string value)
		{
			// String equality decides whether listeners are notified. The dependency check gets
			// the new text and whether it matches the default, on every call.
			if (m_value != value)
			{
				m_value = value;
				NotifyChangeListeners();
			}
			DoDependencyCheck(value, m_value == m_defaultValue);
			DebugEditorPrefsButtonBhv.CheckForVisibilityRefresh();
		}

		public override bool AppendIfNotDefault(string key, StringBuilder newTextFileLines)
		{
			// Skips a null value, so no key is written with nothing after the separator.
			if (m_value != null && m_value != m_defaultValue)
			{
				newTextFileLines.Append(key);
				newTextFileLines.Append(KEY_VALUE_SEPARATORS[0]);
				newTextFileLines.Append(m_value);
				return true;
			}
			return false;
		}

		protected override void DoClearValue()
		{
			// Clearing routes through SetValue, so a value that changes notifies listeners and the
			// dependency check runs again.
			SetValue(m_defaultValue);
		}

		public override bool IsDefaultValue()
		{
			return m_value == m_defaultValue;
		}

		public override void FillEditorGUI()
		{
		}

		public override GameObject GenerateUIWidget(GameObjectPoolBhv togglePool, GameObjectPoolBhv textEntryPool, Transform parentTransform)
		{
			GameObject gameObject = textEntryPool.Spawn(parentTransform);
			TMP_InputField tMP_InputField = FillTextEntryUIWidget(gameObject);
			if (tMP_InputField != null)
			{
				tMP_InputField.text = GetValue().ToString();
				tMP_InputField.onEndEdit.AddListener(delegate
				{
					InputFieldValueChanged(tMP_InputField, this);
				});
			}
			return gameObject;
		}

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsLibrarySearchableStringType val)
		{
			// Empty text is handed to the base ClearValue rather than stored as "", so the widget
			// cannot set an empty value apart from the default.
			if (!(changedInputField.text == ""))
			{
				SetValue(changedInputField.text);
			}
			else
			{
				ClearValue();
			}
		}
	}
}
