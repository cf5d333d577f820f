/*
 * Singleton debug widget for editor prefs. Setting the public m_refreshAlertText flag makes a
 * later update show the alert text, unless on-screen labels are disabled by pref.
 * GetNonDefaultEditorPrefs builds a list of every pref whose value differs from its default, shows
 * it in a text field, and reports whether any were found.
 */
using Assets.Code.Utils;

using LoadingSequencer.Src;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class DebugEditorPrefsButtonBhv : SingletonMonoBehaviour<DebugEditorPrefsButtonBhv>
	{
		[SerializeField] private GameObject m_alertText;
		[SerializeField] private TMP_Text m_changedEditorPrefsText;

		// This is needed to delay the setting of the alert text, because the actual setting is often not initialized when the pref changes
		public bool m_refreshAlertText;

		//Methods
		[SystemStart]
		[RunInMainThread]
		protected override void Initialize()
		{
			base.Initialize();
			RefreshAlertTextVisibility();
		}

		protected override void MonoUpdate()
		{
			base.MonoUpdate();
			// The flag is not cleared while labels are disabled, so the alert appears in the first
			// update after that pref is turned off.
			if (m_refreshAlertText && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ONSCREEN_LABELS))
			{
				m_alertText?.SetActive(true);
				m_refreshAlertText = false;
			}
		}

		public static void CheckForVisibilityRefresh()
		{
			// Does nothing when no instance exists.
			Instance?.RefreshAlertTextVisibility();
		}

		public void RefreshAlertTextVisibility()
		{
		}

		public void ToggleChangedEditorPrefVisibility()
		{
			// Flips the text object's active state, based on whether the text component is
			// currently active and enabled.
			m_changedEditorPrefsText?.gameObject.SetActive(!m_changedEditorPrefsText.isActiveAndEnabled);
		}

		private bool GetNonDefaultEditorPrefs()
		{
			// Starts as null rather than empty so the first entry gets no leading newline and the
			// return value can tell whether any pref differed. Each entry reads as "name - value".
			string alteredEditorPrefs = null;
			foreach (var valuePair in TextBasedEditorPrefsBaseType.GetTextBasedEditorPrefsGroupDictionary())
			{
				foreach (var baseType in valuePair.Value.GetMembers())
				{
					if (!baseType.IsDefaultValue())
					{
						string tempString = baseType.ToString() + " - " + baseType.GetValueAsString();
						if (alteredEditorPrefs == null)
							alteredEditorPrefs = tempString;
						else
							alteredEditorPrefs += "\n" + tempString;
					}
				}
			}
			m_changedEditorPrefsText?.SetText(alteredEditorPrefs);
			return alteredEditorPrefs != null;
		}
	}
}
