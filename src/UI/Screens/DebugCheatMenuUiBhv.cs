/*
 * Builds one debug button per cheat hotkey at Awake. Each button is cloned from a template into a
 * container, and clicking it invokes the hotkey's callback directly, with fixed input values
 * instead of real input.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Code.Locale;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using Assets.Code.UI.Widgets;

namespace Assets.Code.UI.Screens
{
    public class DebugCheatMenuUiBhv : MonoBehaviour
    {
		[Header("Debug Menu - Cheat")]
		[SerializeField] private RectTransform m_Container;
		[SerializeField] private GameObject m_Template;

        protected void Awake()
        {
			foreach (var hotkey in CheatHotKeyType.GetInstances())
			{
				InputBindingUtils.MakePrettyBinding(hotkey.m_PrimaryBinding, hotkey.m_ModifierBinding);
				// A null hotkey name becomes an empty string, used as both the object name and the
				// localization key.
				string label = hotkey.GetName() ?? "";
				// One values instance is built per hotkey and captured by its click lambda, so
				// every click passes that same instance.
				var values = new InputActionDelegateValues(true, false, false, 0, null);
				// The lambda calls GetName again at click time, so the callback receives that
				// name, not the empty-string fallback.
				CreateButton(label, label, () => { hotkey.m_Callback(hotkey.GetName(), values); });
			}
        }

        /// <summary>
        /// Clones the template under the container and uses the label as a localization key. It
        /// sets the font size to 25 when a TextMeshPro child exists, and wires the click handler
        /// before returning the button.
        /// </summary>
        private Button CreateButton(string objname, string label, UnityEngine.Events.UnityAction onClick)
        {
            var buttonObj = Instantiate(m_Template, m_Container);
            buttonObj.name = objname;

            // If they have one
            var locTextBhv = buttonObj.GetComponentInChildren<LocalizeTextBhv>();
            if (locTextBhv != null)
            {
                locTextBhv.locKey = label;
            }

            // If they have one
            var text = buttonObj.GetComponentInChildren<TextMeshProUGUI>();
            if (text != null)
            {
                text.fontSize = 25;
            }
            
            var button = buttonObj.GetComponent<Button>();
            button.onClick.AddListener(onClick);

            return button;
        }
    }
}
