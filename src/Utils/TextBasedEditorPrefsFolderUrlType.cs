/*
 * Holds a string debug preference, labelled as a folder URL, with a pooled text-entry widget and
 * the same save rule as the other pref types: only non-null values that differ from the default
 * are written. Typed text is stored as-is, with no parsing or path handling, and empty text clears
 * the pref back to the default.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsFolderUrlType : TextBasedEditorPrefsBaseType
	{
		public static readonly string STRING_TYPENAME = "Folder Url";

		public readonly string m_defaultValue = "";

		private string m_value = "";

		public TextBasedEditorPrefsFolderUrlType(string name, string defaultValue, string description, string groupName, bool displaysInGame = true)
			: base(name, description, groupName, displaysInGame)
		{
			m_defaultValue = defaultValue;
			m_value = defaultValue;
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
			// Uses string value equality, so setting the same text again skips the notify but
			// still runs the dependency check and the visibility refresh.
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
			// The null check keeps a null value from being written as a key followed by the
			// separator and nothing else.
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
			// Goes through SetValue, so a clear that changes the value notifies listeners and
			// reruns the dependency check, unlike the bool and numeric pref types, which only
			// reset the field.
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

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsFolderUrlType val)
		{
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
