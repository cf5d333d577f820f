/*
 * Holds a boolean debug preference with a fixed default, exposed both as text for the pref file
 * and as a pooled toggle widget. Text input goes through SetValue(string), which converts via
 * StringUtils.ToBoolOrDefault and lands in SetValue(bool), and the toggle's change listener ends
 * there too. AppendIfNotDefault writes the pref out only when its value differs from the default.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsBoolType : TextBasedEditorPrefsBaseType
	{
		public static readonly string BOOL_TYPENAME = "Bool";

		public readonly bool m_defaultValue;

		private bool m_value;

		public TextBasedEditorPrefsBoolType(string name, bool defaultValue, string description, string groupName, bool displaysInGame = true)
			: base(name, description, groupName, displaysInGame)
		{
			m_defaultValue = defaultValue;
			m_value = defaultValue;
		}

		public bool GetValue()
		{
			return m_value;
		}

		public override string GetValueAsString()
		{
			return m_value.ToString();
		}

		public override void SetValue(string value)
		{
			SetValue(StringUtils.ToBoolOrDefault(value));
		}

		public void SetValue(bool value)
		{
			if (value != m_value)
			{
				m_value = value;
				NotifyChangeListeners();
			}
			// Runs on every call, even when the value is unchanged, passing the value's text form
			// (True or False) and whether the pref is back at its default.
			DoDependencyCheck(value.ToString(), m_value == m_defaultValue);
			DebugEditorPrefsButtonBhv.CheckForVisibilityRefresh();
		}

		public override bool AppendIfNotDefault(string key, StringBuilder newTextFileLines)
		{
			if (m_value != m_defaultValue)
			{
				newTextFileLines.Append(key);
				newTextFileLines.Append(KEY_VALUE_SEPARATORS[0]);
				// StringBuilder.Append(bool) writes True or False; no line break is added here, so
				// the caller must separate entries.
				newTextFileLines.Append(m_value);
				return true;
			}
			return false;
		}

		protected override void DoClearValue()
		{
			// Resets the field only; unlike SetValue, it neither notifies listeners nor runs the
			// dependency check.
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
			GameObject gameObject = togglePool.Spawn(parentTransform);
			Toggle toggle = FillToggleUIWidget(gameObject);
			if (toggle != null)
			{
				toggle.isOn = GetValue();
				toggle.onValueChanged.AddListener(delegate
				{
					ToggleValueChanged(toggle, this);
				});
			}
			return gameObject;
		}

		private void ToggleValueChanged(Toggle changedToggle, TextBasedEditorPrefsBoolType val)
		{
			SetValue(changedToggle.isOn);
		}
	}
}
