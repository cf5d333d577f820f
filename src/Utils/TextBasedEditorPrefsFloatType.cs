/*
 * Holds a float debug preference with a fixed default, edited through a pooled text-entry widget
 * and saved only when it differs from the default. Strings from the pref file go through
 * StringUtils.ToFloatOrDefault into SetValue(float). Text typed in the widget is parsed when
 * editing ends: empty text clears the pref, and text that fails to parse falls back to the
 * default.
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
	public class TextBasedEditorPrefsFloatType : TextBasedEditorPrefsBaseType
	{
		public static readonly string FLOAT_TYPENAME = "Float";

		public readonly float m_defaultValue;

		private float m_value;

		public TextBasedEditorPrefsFloatType(string name, float defaultValue, string description, string groupName, bool displaysInGame = true)
			: base(name, description, groupName, displaysInGame)
		{
			m_defaultValue = defaultValue;
			m_value = defaultValue;
		}

		public float GetValue()
		{
			return m_value;
		}

		public override string GetValueAsString()
		{
			return m_value.ToString();
		}

		public override void SetValue(string value)
		{
			SetValue(StringUtils.ToFloatOrDefault(value));
		}

		public void SetValue(float value)
		{
			// Exact float comparison, so any bit-level difference counts as a change and notifies
			// listeners.
			if (m_value != value)
			{
				m_value = value;
				NotifyChangeListeners();
			}
			DoDependencyCheck(value.ToString(), m_value == m_defaultValue);
			DebugEditorPrefsButtonBhv.CheckForVisibilityRefresh();
		}

		public override bool AppendIfNotDefault(string key, StringBuilder newTextFileLines)
		{
			if (m_value != m_defaultValue)
			{
				newTextFileLines.Append(key);
				newTextFileLines.Append(KEY_VALUE_SEPARATORS[0]);
				// Written with the invariant culture, so a value like 1.5 is saved as "1.5"
				// whatever the system locale.
				newTextFileLines.Append(m_value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				return true;
			}
			return false;
		}

		protected override void DoClearValue()
		{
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
				// Same invariant formatting as the saved text, so the field shows "1.5" rather
				// than a locale form.
				tMP_InputField.text = GetValue().ToString(System.Globalization.CultureInfo.InvariantCulture);
				tMP_InputField.onEndEdit.AddListener(delegate
				{
					InputFieldValueChanged(tMP_InputField, this);
				});
			}
			return gameObject;
		}

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsFloatType val)
		{
			// Empty text resets through the base ClearValue instead of being parsed. Any other
			// text is parsed, and text that fails to parse sets the default, so typing "abc" over
			// 2.5 with default 1 leaves 1.
			if (!(changedInputField.text == ""))
			{
				float result = m_defaultValue;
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
