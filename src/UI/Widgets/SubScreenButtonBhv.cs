using Assets.Code.Locale;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// The tab button of one sub screen in a collection: shows the screen's icon, name and
    /// notification icon, and toggles the screen when clicked.
    /// </summary>
    public class SubScreenButtonBhv : MonoBehaviour
    {
        [SerializeField] private Button m_Button;
        [SerializeField] private Image m_Icon;
        [SerializeField] private TextMeshProUGUI m_Label;
        [SerializeField] private GameObject m_NotificationIcon;
        [SerializeField] private GameObject m_Highlight;

        private SubScreenCollectionBhv m_Collection;
        private SubScreenElementBhv m_Element;

        public Button GetButton()
        {
            return m_Button;
        }

        public void Populate(SubScreenCollectionBhv collection, SubScreenElementBhv element)
        {
            m_Collection = collection;
            m_Element = element;
            m_Button.onClick.RemoveListener(HandleClick);
            m_Button.onClick.AddListener(HandleClick);
            Refresh();
        }

        /// <summary>
        /// Re-reads the element's icon, name and lock state, for example after a language change.
        /// </summary>
        public void Refresh()
        {
            if (m_Element == null)
            {
                return;
            }
            bool isUnlocked = m_Element.IsUnlocked();
            if (m_Icon != null)
            {
                m_Icon.sprite = m_Element.GetButtonSprite();
                m_Icon.color = m_Element.GetTabColor();
            }
            if (m_Label != null)
            {
                m_Label.text = isUnlocked ? m_Element.GetScreenName() : Localization.Instance.GetString(m_Element.GetLockedString());
            }
            m_Button.interactable = isUnlocked;
            CheckNotificationIcon();
        }

        /// <summary>
        /// Marks the button of the open sub screen, in the element's active colour.
        /// </summary>
        public void Highlight(bool isHighlighted)
        {
            if (m_Highlight != null)
            {
                m_Highlight.SetActive(isHighlighted);
            }
            if (m_Icon != null && m_Element != null)
            {
                m_Icon.color = isHighlighted ? m_Element.GetActiveColor() : m_Element.GetTabColor();
            }
        }

        public void CheckNotificationIcon()
        {
            if (m_NotificationIcon != null)
            {
                m_NotificationIcon.SetActive(m_Element != null && m_Element.GetShouldShowNotificationIcon());
            }
        }

        private void HandleClick()
        {
            if (m_Collection != null && m_Element != null && m_Element.IsUnlocked())
            {
                m_Collection.ToggleSubScreenElement(m_Element);
            }
        }
    }
}
