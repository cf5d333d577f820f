/*
 * Represents one sub-screen that can be managed by a SubScreenCollectionBhv. It exposes its tab
 * sprite, colours, localized name, lock text and notification flag for the collection's buttons.
 * Once Init stores the collection, open and close requests are routed through that collection;
 * without one, toggling or closing sets this screen's own ScreenState to Closing. While the
 * collection reports UseFastTransition, the fast opening and closing timelines replace the base
 * ones if they are assigned. Subclasses override the notification and unlock checks.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.EventSystems;
using Assets.Code.UI.Screens;
using Assets.Code.Locale;
using Assets.Code.Utils;
using Assets.Code.Events;
using Assets.Code.UI.Events;
using Assets.Code.Inputs;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.UI.Managers;
using UnityEngine.UI;
using Assets.Code.Run;

namespace Assets.Code.UI.Widgets
{
    public class SubScreenElementBhv : UiScreenBhv
    {
        [Header("SubScreen Element")]
        [SerializeField] private Sprite m_ButtonSprite;
        [SerializeField] private Color m_tabColor;
        [SerializeField] private Color m_activeColor;
        [SerializeField] private string m_ScreenNameLocString;
        [SerializeField] private string m_LockedLocString;
        /// <summary>
        /// Used in place of the base closing timeline only while the owning collection has
        /// UseFastTransition set; if left null, the base timeline is used.
        /// </summary>
        [SerializeField] private TimelineAsset m_FastCloseTimeline;
        [SerializeField] private TimelineAsset m_FastOpenTimeline;
        /// <summary>
        /// Set by Init. It stays null for an element that no collection manages, and then
        /// ToggleVisibility and CloseSubscreen close the screen directly.
        /// </summary>
        protected SubScreenCollectionBhv m_subScreenCollectionBhv;

        protected override void Awake()
        {
            base.Awake();
        }

        public bool HasSubScreenContainer { get { return m_subScreenCollectionBhv != null; } }

        public Sprite GetButtonSprite()
        {
            return m_ButtonSprite;
        }

        public Color GetTabColor()
        {
            return m_tabColor;
        }

        public Color GetActiveColor()
        {
            return m_activeColor;
        }
        
        /// <summary>
        /// Looks the key up through Localization on every call, so the name follows the current
        /// language.
        /// </summary>
        public string GetScreenName()
        {
            return Localization.Instance.GetString(m_ScreenNameLocString);
        }

        public virtual bool GetShouldShowNotificationIcon()
        {
            return false;
        }

        /// <summary>
        /// Defaults to unlocked; subclasses can override this to gate access.
        /// </summary>
        public virtual bool IsUnlocked()
        {
            return true;
        }

        /// <summary>
        /// Returns the raw key stored in m_LockedLocString, unlike GetScreenName, which localizes
        /// its key.
        /// </summary>
        public string GetLockedString()
        {
            return m_LockedLocString;
        }

        /// <summary>
        /// Every collection-dependent path checks for null, so an element that never receives Init
        /// still works as a standalone screen.
        /// </summary>
        public void Init(SubScreenCollectionBhv subScreenCollectionBhv)
        {
            m_subScreenCollectionBhv = subScreenCollectionBhv;

            //Force canvas sorting refresh to ensure unity renders them correctly
            Canvas[] canvases = GetComponentsInChildren<Canvas>();
            foreach(Canvas canvas in canvases)
            {
                // The original value is restored straight after the toggle, so each canvas keeps
                // its configured setting and only the refresh remains.
                bool overrideSorting = canvas.overrideSorting;
                canvas.overrideSorting = false;
                canvas.overrideSorting = overrideSorting;
            }
        }

        /// <summary>
        /// With a collection, the collection decides whether this element opens or closes.
        /// </summary>
        public void ToggleVisibility()
        {
            if (m_subScreenCollectionBhv != null)
            {
                m_subScreenCollectionBhv.ToggleSubScreenElement(this);
            }
            else
            {
                ScreenState = UiScreenState.Closing;
            }
        }

        public void CloseSubscreen()
        {
            if (m_subScreenCollectionBhv != null)
            {
                m_subScreenCollectionBhv.CloseSubScreenElement(this);
            }
            else
            {
                ScreenState = UiScreenState.Closing;
            }
        }

        public void HandleCloseButton()
        {
            ToggleVisibility();
        }
        
        /// <summary>
        /// Example: a collection with UseFastTransition true but no m_FastOpenTimeline assigned
        /// still yields the base opening timeline.
        /// </summary>
        protected override PlayableAsset GetOpeningTimeline()
        {
            if (m_subScreenCollectionBhv != null && m_subScreenCollectionBhv.UseFastTransition)
            {
                return m_FastOpenTimeline != null ? m_FastOpenTimeline : base.GetOpeningTimeline();
            }

            return base.GetOpeningTimeline();
        }

        protected override PlayableAsset GetClosingTimeline()
        {
            if (m_subScreenCollectionBhv != null && m_subScreenCollectionBhv.UseFastTransition)
            {
                return m_FastCloseTimeline != null ? m_FastCloseTimeline : base.GetClosingTimeline();
            }

            return base.GetClosingTimeline();
        }

        /// <summary>
        /// Only a right click closes the screen, and only when CanCloseWithHotkey allows it. Other
        /// clicks are ignored, and the base handler is not called.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (CanCloseWithHotkey && eventData.button == PointerEventData.InputButton.Right)
            {
                CloseSubscreen();
            }
        }

        protected override void OnFinishedOpening()
        {
            base.OnFinishedOpening();
        }

        /// <summary>
        /// Lets a subclass whose GetShouldShowNotificationIcon result has changed ask the
        /// collection to refresh its buttons' icons. Does nothing without a collection.
        /// </summary>
        public void CheckButtonNotificationIcons()
        {
            if(m_subScreenCollectionBhv != null)
            {
                m_subScreenCollectionBhv.CheckButtonNotifications();
            }
        }
    }
}
