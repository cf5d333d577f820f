using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;

namespace Assets.Code.Story
{
    public class StoryPresentationBhv : SingletonMonoBehaviour<StoryPresentationBhv>
    {
        protected override void Start()
        {
            AddEventListeners();
        }
        protected override void OnDestroy()
        {
            RemoveEventListeners();
            base.OnDestroy();
        }
        private void AddEventListeners()
        {
        }
        private void RemoveEventListeners()
        {
        }
        /// <summary>
        /// True while pop text is showing or the active story screen is still presenting. With no
        /// pop text manager the story screen is not checked, so this returns false.
        /// </summary>
        public bool IsPresenting()
        {
            bool isPresenting = false;
            if (SingletonMonoBehaviour<PopTextManager>.HasInstance(false))
            {
                isPresenting |= SingletonMonoBehaviour<PopTextManager>.Instance.IsPopTextDisplaying(false);

                UiScreenBhv storyScreenBhv = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveStoryScreen();
                if (storyScreenBhv != null)
                {
                    StoryScreenBhv storyScreen = storyScreenBhv.GetWidget<StoryScreenBhv>();
                    isPresenting |= storyScreen.IsPresenting();
                }
            }
            return isPresenting;
        }
    }
}
