/*
 * Holds a free-text debug preference with a default, edited through a pooled text-entry widget and
 * written to the pref text only when non-null and different from the default. Pref-file text and
 * typed text both reach SetValue unchanged. Empty typed text goes to the base ClearValue, and
 * DoClearValue in turn calls SetValue with the default.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsStringType : TextBasedEditorPrefsBaseType
	{
		public static readonly string STRING_TYPENAME = "String";

		public readonly string m_defaultValue = "";

		private string m_value = "";

		public TextBasedEditorPrefsStringType(string name, string defaultValue, string description, string groupName, bool displaysInGame = true)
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
			// Ordinal string equality: "Abc" and "abc" differ and trigger a notify.
			if (m_value != value)
			{
				m_value = value;
				NotifyChangeListeners();
			}
			// Runs even when the text is unchanged, passing whether the pref now equals its
			// default.
			DoDependencyCheck(value, m_value == m_defaultValue);
			DebugEditorPrefsButtonBhv.CheckForVisibilityRefresh();
		}

		public override bool AppendIfNotDefault(string key, StringBuilder newTextFileLines)
		{
			// The null guard keeps a key from being written with an empty value after the
			// separator.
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
			// Goes through SetValue, so clearing a changed value notifies listeners; there is no
			// separate reset path.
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

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsStringType val)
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
