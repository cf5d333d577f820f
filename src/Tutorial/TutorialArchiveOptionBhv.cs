/*
 * One entry in the tutorial archive list, which shows a localized title and an unread marker and,
 * on selection, tells the parent archive widget to show its tutorial. Init must run before
 * selection, because OnSelect passes the stored type to the parent.
 */
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Audio;
using Assets.Code.UI.Widgets;
using Assets.Code.Locale;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Assets.Code.Tutorial
{
    public class TutorialArchiveOptionBhv : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler, ICancelHandler
    {
        [SerializeField] TutorialArchiveWidgetBhv m_parentScreenBhv;
        TutorialType m_type;

        public void Init(TutorialType minorType, bool viewed)
        {
            m_type = minorType;
            DataContextBhv context = GetComponent<DataContextBhv>();
            // For example, an event id of 3 gives the key "tutorial_t3_title".
            string locKey = string.Format("tutorial_t{0}_title", minorType.m_eventId);
            
            GetComponentInChildren<TextMeshProUGUI>().text = Localization.Instance.GetString(locKey, true);
            // The notification icon is shown only for tutorials not yet viewed.
            context.SetBoolValue("notification_icon", !viewed);
        }

        public void OnCancel(BaseEventData eventData)
        {
        }

        public void OnDeselect(BaseEventData eventData)
        {
        }

        public void OnSelect(BaseEventData eventData)
        {
            AudioMgr.Instance.Play(AudioPathsBhv.Mouseover, 8, null);
            // The parent widget is assigned in the inspector, not found at runtime.
            m_parentScreenBhv.ViewTutorialType(m_type);
        }
    }
}
