/*
 * Shows one quirk reward as an icon: the disease sprite for diseases, the quirk sprite otherwise.
 * Exactly one of two tooltips is enabled: the full quirk tooltip when showIcons is true, or a
 * plain text tooltip holding just the quirk's name. Both fills run as post-start callbacks.
 */
using Assets.Code.Actor;
using Assets.Code.Quirk;
using Assets.Code.UI.Tooltips;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class QuirkRewardBhv : MonoBehaviour
    {
        [SerializeField]
        private Image m_icon = default;

        [SerializeField]
        private Sprite m_quirkIcon = default;

        [SerializeField]
        private Sprite m_diseaseIcon = default;

        [SerializeField]
        private QuirkTooltipBhv m_quirkTooltip = default;

        [SerializeField]
        private TextTooltipBhv m_textTooltip = default;

        public void Init(QuirkDefinition quirk, bool showIcons)
        {
            if (quirk.IsDisease == true)
            {
                m_icon.sprite = m_diseaseIcon;
            }
            else
            {
                m_icon.sprite = m_quirkIcon;
            }

            if(showIcons)
            {
                m_quirkTooltip.enabled = true;
                m_textTooltip.enabled = false;

                m_quirkTooltip.AddPostStartCallback(() => m_quirkTooltip.Populate(quirk, (ActorDataClass)null, true));
            }
            else
            {
                m_quirkTooltip.enabled = false;
                m_textTooltip.enabled = true;

                // The name lookup passes no actor class.
                string actorDataClass = null;
                string quirkName = QuirkDescription.GetNameString(quirk, actorDataClass, true);

                m_textTooltip.AddPostStartCallback(() => m_textTooltip.Populate(quirkName));
            }
        }
    }
}
