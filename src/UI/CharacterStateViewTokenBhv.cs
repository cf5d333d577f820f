/*
 * Shows one character-state entry as a UI token: Populate overwrites the title text, description
 * text and icon sprite in one call, and OnRecycle is an empty hook.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class CharacterStateViewTokenBhv : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_TitleLabel;

        [SerializeField]
        private TextMeshProUGUI m_DescLabel;

        [SerializeField]
        private Image m_Icon;

        public void Populate(string title, string desc, Sprite icon)
        {
            m_TitleLabel.text = title;
            m_DescLabel.text = desc;
            m_Icon.sprite = icon;
        }

        public void OnRecycle()
        {
        }
    }
}
