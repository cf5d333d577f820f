using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// The inn sub screen where the next biome is chosen; its button shows a notification until a
    /// choice is made.
    /// </summary>
    public class SubScreenBiomeChoiceBhv : SubScreenElementBhv
    {
        // Each choice card shows one of the inn's next biomes; picking one selects it, and the card's close closes the screen.
        protected override void Awake()
        {
            base.Awake();
            BiomeChoiceBhv[] cards = GetComponentsInChildren<BiomeChoiceBhv>(true);
            var choices = SingletonMonoBehaviour<InnBhv>.Instance.GetBiomeChoices();
            for (int i = 0; i < cards.Length && i < choices.Count; i++)
            {
                cards[i].Init(i, choices[i], SingletonMonoBehaviour<InnBhv>.Instance.SetSelectedBiomeChoiceIndex, CloseSubscreen);
            }
        }

        public override bool GetShouldShowNotificationIcon()
        {
            return SingletonMonoBehaviour<InnBhv>.HasInstance() && !SingletonMonoBehaviour<InnBhv>.Instance.HasSelectedBiomeChoice();
        }
    }
}
