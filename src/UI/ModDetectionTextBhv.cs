/*
 * Shows the alert object at start when AnalyticsBhv reports a mod, unless the setting that
 * disables on-screen labels is on.
 */
using Assets.Code.Analytics;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.UI
{
	public class ModDetectionTextBhv : MonoBehaviour
	{
		[SerializeField]
		GameObject m_alertText;

		void Start()
        {
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DISABLE_ONSCREEN_LABELS))
            {
				m_alertText.SetActive(false);
            }
			else
            {
				m_alertText.SetActive(AnalyticsBhv.IsModDetected());
			}
		}

	}
}
