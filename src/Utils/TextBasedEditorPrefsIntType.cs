/*
 * Holds an integer debug preference with a constructor-given default, saved only when it differs
 * from that default. It is edited through a pooled text-entry widget whose listener fires when
 * editing ends. Pref text comes in through StringUtils.ToIntOrDefault and typed text through
 * ParseInvariantUtils.TryParse, and both end in SetValue(int); empty typed text goes to the base
 * ClearValue instead.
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
	public class TextBasedEditorPrefsIntType : TextBasedEditorPrefsBaseType
	{
		public static readonly string INT_TYPENAME = "Int";

		public readonly int m_defaultValue;

		private int m_value;

		public TextBasedEditorPrefsIntType(string name, int defaultValue, string description, string groupName, bool displaysInGame = true)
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
			// Listeners hear only real changes, while the dependency check and the visibility
			// refresh run on every set, including a repeat of the current value.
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
				newTextFileLines.Append(m_value);
				return true;
			}
			return false;
		}

		protected override void DoClearValue()
		{
			// Plain field reset: no notify and no dependency check from here.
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
				// onEndEdit fires when editing finishes, not on each keystroke, so partial input
				// such as "-" is not parsed while the user is still typing.
				tMP_InputField.onEndEdit.AddListener(delegate
				{
					InputFieldValueChanged(tMP_InputField, this);
				});
			}
			return gameObject;
		}

		private void InputFieldValueChanged(TMP_InputField changedInputField, TextBasedEditorPrefsIntType val)
		{
			if (!(changedInputField.text == ""))
			{
				// Parse failure falls back to the default, so "12a" with default 5 sets 5 rather
				// than keeping the old value.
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
