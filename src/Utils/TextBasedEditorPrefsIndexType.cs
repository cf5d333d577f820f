/*
 * Holds an integer debug preference edited through a pooled text-entry widget and saved only when
 * it differs from its default. Pref-file strings go through StringUtils.ToIntOrDefault and typed
 * text through ParseInvariantUtils.TryParse. Both paths end in SetValue(int), which notifies
 * listeners only on a change but always runs the dependency check.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using Assets.Code.Utils.Serialization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsIndexType : TextBasedEditorPrefsBaseType
	{
		public static readonly string INDEX_TYPENAME = "Index";

		/// <summary>
		/// The constructor overwrites this, so the -1 initial value never survives construction.
		/// </summary>
		public readonly int m_defaultValue = -1;

		private int m_value = -1;

		public TextBasedEditorPrefsIndexType(string name, int defaultValue, string description, string groupName, bool displaysInGame = true)
			: base(name, description, groupName, displaysInGame)
		{
			m_defaultValue = defaultValue;
			m_value = defaultValue;
		}

		public int GetValue()
		{
			return m_value;
		}

		public override string GetValueAsString()
		{
			return m_value.ToString();
		}

		public override void SetValue(string value)
		{
			SetValue(StringUtils.ToIntOrDefault(value));
		}

		public void SetValue(int value)
		{
			if (m_value != value)
			{
				m_value = value;
				NotifyChangeListeners();
			}
			// Passed the new value's text, e.g. "3", and true when it equals the default, even
			// when nothing changed.
			DoDependencyCheck(value.ToString(), m_value == m_defaultValue);
			DebugEditorPrefsButtonBhv.CheckForVisibilityRefresh();
		}

		public override bool AppendIfNotDefault(string key, StringBuilder newTextFileLines)
		{
			if (m_value != m_defaultValue)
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
			// Plain field reset, with no notify and no dependency check.
			m_value = m_defaultValue;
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

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsIndexType val)
		{
			if (!(changedInputField.text == ""))
			{
				// Example with default -1: text "7" sets 7, text "x" fails to parse and sets -1,
				// and empty text goes to ClearValue.
				int result = m_defaultValue;
				if (ParseInvariantUtils.TryParse(changedInputField.text, out result))
				{
					SetValue(result);
				}
				else
				{
					SetValue(m_defaultValue);
				}
			}
			else
			{
				ClearValue();
			}
		}
	}
}
