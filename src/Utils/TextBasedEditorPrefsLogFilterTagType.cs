/*
 * Holds one boolean log-filter switch per tag, shown as a pooled toggle, plus a single dirty flag
 * shared by every instance. Any change through SetValue, and any clear, sets the flag. A consumer
 * polls IsDirty and calls ClearDirtyFlag after reacting, so one poll covers changes to many tags.
 * The implicit string conversion lets a tag object stand in for its name.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.UI;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.Utils
{
	public class TextBasedEditorPrefsLogFilterTagType : TextBasedEditorPrefsBaseType
	{
		public static readonly string LOG_FILTER_TAG_TYPENAME = "Log Filter Tag";

		/// <summary>
		/// Static and shared by all tags. It starts true, so the first IsDirty poll reports dirty
		/// before any tag has changed.
		/// </summary>
		private static bool m_isDirty = true;

		public readonly bool m_defaultValue;

		private bool m_value;

		public TextBasedEditorPrefsLogFilterTagType(string name, bool defaultValue, string description, string groupName, bool displaysInGame = true)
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
			if (m_value != value)
			{
				m_value = value;
				// Set only on a real change and before listeners run, so a listener that polls
				// IsDirty already sees true.
				m_isDirty = true;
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
			m_value = m_defaultValue;
			// Marks the flag dirty even when the value was already the default, and skips the
			// notify that SetValue does.
			m_isDirty = true;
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

		private void ToggleValueChanged(Toggle changedToggle, TextBasedEditorPrefsLogFilterTagType val)
		{
			SetValue(changedToggle.isOn);
		}

		public static bool IsDirty()
		{
			return m_isDirty;
		}

		/// <summary>
		/// Clears the shared flag for every tag at once, so it should be called only after all
		/// pending tag changes have been handled.
		/// </summary>
		public static void ClearDirtyFlag()
		{
			m_isDirty = false;
		}

		/// <summary>
		/// Returns GetName, so a tag passed where a string is expected is used as its pref name.
		/// </summary>
		public static implicit operator string(TextBasedEditorPrefsLogFilterTagType tag)
		{
			return tag.GetName();
		}
	}
}
