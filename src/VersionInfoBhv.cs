/*
 * Shows the application version through a data context entry: Start builds the string once, the
 * next Update pushes it, and Update can also toggle the text component from an editor preference.
 */
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Utils.Version;
using TMPro;
using UnityEngine;

// Prefab data context must contain a string data entry called "version_text" for this script to work properly.
public class VersionInfoBhv : MonoBehaviour
{
    [Header("Version Info")]
    [SerializeField] private DataContextBhv m_dataContextBhv;
    [SerializeField] private bool m_ToggleVisibilityFromEditorPrefs;

    /// <summary>
    /// Write-only; each assignment goes to the data context, never to the text component.
    /// </summary>
    private string VersionText 
    {
        set
        {
            m_dataContextBhv.SetStringValue("version_text", value);
        } 
    }

    private string m_Version = "0";
    private string m_VersionString = ":-)";
    /// <summary>
    /// Set by SetVersionText and cleared by Update, so the string is pushed once per change.
    /// </summary>
    private bool m_NeedsUpdate;
    private TMP_Text m_textComponent;

    private void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        m_Version = Application.version;
        m_textComponent = GetComponent<TMP_Text>();
        SetVersionText(m_Version, VersionInfoUtils.GetVersionNumber().ToString());
    }

    private void Update()
    {
        if (m_NeedsUpdate)
        {
            m_NeedsUpdate = false;
            VersionText = m_VersionString;
        }

        if (m_ToggleVisibilityFromEditorPrefs)
        {
            // Read every frame while the toggle is on; with no TMP_Text on this object the toggle
            // does nothing.
            bool showVersionNumber = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.SHOW_PLASTIC_CHANGESET_NUMBER);

            if (m_textComponent != null)
            {
                if (m_textComponent.enabled != showVersionNumber)
                    m_textComponent.enabled = showVersionNumber;
            }
        }
    }

    private void SetVersionText(string version, string changeset)
    {
        // if editor only, include the changeset
        if (Application.isEditor)
        {
            // For example, version 1.2 and number 345 give 1.2.345.
            m_VersionString = version + "." + changeset;
        }
        else
        {
            m_VersionString = version;
        }
        m_NeedsUpdate = true;
    }
}
