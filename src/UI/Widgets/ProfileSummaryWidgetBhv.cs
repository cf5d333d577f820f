/*
 * Fills a profile summary screen from the current profile and pushes each value into a data
 * context under a string key. Boss encounter, victory and hope counts come first. Altar, item,
 * cosmetic and hero-story percentages follow, each computed by passing a group-id filter to
 * GetCalculatedGroupProgress. A second DLC percentage and a localized suffix are appended when DLC
 * is owned (altar) or when DLC group values exist (the others). An achievement list is then
 * rebuilt from a pool with locked entries last. Opening makes the pause menu, and in main-menu
 * mode the main menu selectables, non-interactable. Closing restores them, and the list layout is
 * rebuilt once opening completes.
 */
using Assets.Code.Achievements;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.DLC;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
  public class ProfileSummaryWidgetBhv : UiScreenWidgetBhv
  {
    [SerializeField] private DataContextBhv m_dataContextBhv;

    [Header("Achievements")]
    [SerializeField] private GameObjectPoolBhv m_achievementPoolBhv;
    [SerializeField] private Color m_unlockedAchievementTitleColour;
    [SerializeField] private Color m_lockedAchievementTitleColour;

    /// <summary>
    /// Pooled entries spawned on the last open, split by unlock state so locked ones can be moved
    /// last and all of them recycled on the next open.
    /// </summary>
    private List<GameObject> m_achievementsAdded = new List<GameObject>();
    private List<GameObject> m_lockedAchievementsAdded = new List<GameObject>();

    public override void OnScreenOpenStart()
    {
      base.OnScreenOpenStart();
      // Underlying menus stay non-interactable while this screen is open. OnScreenCloseStart
      // reverses this using the same game-mode check.
      SingletonMonoBehaviour<CommonUiBhv>.Instance.SetPauseMenuCanvasGroupInteractable(false);
      if(GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
      {
        SingletonMonoBehaviour<MainMenuUiBhv>.Instance.SetMainMenuSelectablesInteractable(false);
      }
      ProfileInstance profileInst = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();

      //Boss Encounters
      int boss_encounters_count = profileInst.GetBossSelectTotalCount();
      m_dataContextBhv.SetStringValue("expedition_value", boss_encounters_count.ToString());

      //Boss Victories
      int boss_victories_count = profileInst.GetBossVictoryTotalCount();
      m_dataContextBhv.SetStringValue("victory_value", boss_victories_count.ToString());

      //Hope Earned
      int hope_earned_count = profileInst.GetHopeCollected();
      m_dataContextBhv.SetStringValue("hope_value", hope_earned_count.ToString());

      //Altar
      IReadOnlyList<string> baseGameProgressGroupIds = new List<string>
      {
        "base",
        "base_cosmetic",
        "base_item"
      };
      float altarProgressBaseGame = profileInst.GetCalculatedGroupProgress((string progressGroupId) => 
      {
        return ListUtils.Contains(baseGameProgressGroupIds, progressGroupId);
      });

      IReadOnlyList<string> dlcGameProgressGroupIds = new List<string>
      {
        "dlc",
        "dlc_cosmetic"
      };
      float altarProgressDLC = profileInst.GetCalculatedGroupProgress((string progressGroupId) =>
      {
        return ListUtils.Contains(dlcGameProgressGroupIds, progressGroupId);
      });
      // Progress is scaled by 100 and rounded, so 0.456 becomes 45.6, which shows as "46%".
      string progressLabelAltar = string.Format("{0}%", MathUtils.RoundToInt(altarProgressBaseGame * 100f));
      string altarLabelText = Singleton<Localization>.Instance.GetString("profile_summary_altar_progress_label");
      // The altar adds its DLC part only when at least one DLC is owned, giving labels such as
      // "46% / 10%". Items, cosmetics and heroes instead check whether calculated values exist for
      // their DLC group.
      if (DLCManager.Instance.GetAllOwnedDLCNames().Count > 0)
      {
        progressLabelAltar += string.Format(" / {0}%", MathUtils.RoundToInt(altarProgressDLC * 100f));
        altarLabelText += Singleton<Localization>.Instance.GetString("profile_summary_dlc_distinguish");
      }
      m_dataContextBhv.SetStringValue("altar_value", progressLabelAltar);
      m_dataContextBhv.SetStringValue("altar_title_label", altarLabelText);

      //Items
      float itemProgressBase = profileInst.GetCalculatedGroupProgress((string progressGroupId) => 
      {
        return progressGroupId == "base_item";
      });
      string itemProgressLabel = string.Format("{0}%", MathUtils.RoundToInt(itemProgressBase * 100f));
      string itemLabelText = Singleton<Localization>.Instance.GetString("profile_summary_items_collected_label");

      // Without "dlc_item" values, the label shows only the base percentage and the plain
      // localized title.
      if (profileInst.GetDoesCalculatedGroupValuesExist("dlc_item"))
      {
        float itemProgressDLC = profileInst.GetCalculatedGroupProgress((string progressGroupId) =>
        {
          return progressGroupId == "dlc_item";
        });
        itemProgressLabel += string.Format(" / {0}%", MathUtils.RoundToInt(itemProgressDLC * 100f));
        itemLabelText += Singleton<Localization>.Instance.GetString("profile_summary_dlc_distinguish");
      }
      m_dataContextBhv.SetStringValue("items_value", itemProgressLabel);
      m_dataContextBhv.SetStringValue("item_title_label", itemLabelText);

      //Cosmetics
      float cosmeticProgressBase = profileInst.GetCalculatedGroupProgress((string progressGroupId) => 
      {
        return progressGroupId == "base_cosmetic";
      });
      string cosmeticProgressLabel = string.Format("{0}%", MathUtils.RoundToInt(cosmeticProgressBase * 100f));
      string cosmeticLabelText = Singleton<Localization>.Instance.GetString("profile_summary_cosmetics_label");

      if (profileInst.GetDoesCalculatedGroupValuesExist("dlc_cosmetic"))
      {
        float cosmeticProgressDLC = profileInst.GetCalculatedGroupProgress((string progressGroupId) =>
        {
          return progressGroupId == "dlc_cosmetic";
        });
        cosmeticProgressLabel += string.Format(" / {0}%", MathUtils.RoundToInt(cosmeticProgressDLC * 100f));
        cosmeticLabelText += Singleton<Localization>.Instance.GetString("profile_summary_dlc_distinguish");
      }
      m_dataContextBhv.SetStringValue("cosmetic_value", cosmeticProgressLabel);
      m_dataContextBhv.SetStringValue("cosmetics_title_label", cosmeticLabelText);

      //Heroes
      float heroProgressBase = profileInst.GetCalculatedGroupProgress((string progressGroupId) => 
      {
        // Hero progress reads the "base_story" group, which is not among the altar base groups.
        return progressGroupId == "base_story";
      });
      string heroProgressLabel = string.Format("{0}%", MathUtils.RoundToInt(heroProgressBase * 100f));
      string heroLabelText = Singleton<Localization>.Instance.GetString("profile_summary_hero_story_label");

      if (profileInst.GetDoesCalculatedGroupValuesExist("dlc_story"))
      {
        float heroProgressDLC = profileInst.GetCalculatedGroupProgress((string progressGroupId) =>
        {
          return progressGroupId == "dlc_story";
        });
        heroProgressLabel += string.Format(" / {0}%", MathUtils.RoundToInt(heroProgressDLC * 100f));
        heroLabelText += Singleton<Localization>.Instance.GetString("profile_summary_dlc_distinguish");
      }
      m_dataContextBhv.SetStringValue("hero_story_value", heroProgressLabel);
      m_dataContextBhv.SetStringValue("story_title_label", heroLabelText);

      //Achievements populate
      PopulateAchievements(profileInst);
    }
    public override void OnScreenCloseStart()
    {
      base.OnScreenCloseStart();
      SingletonMonoBehaviour<CommonUiBhv>.Instance.SetPauseMenuCanvasGroupInteractable(true);
      if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
      {
        SingletonMonoBehaviour<MainMenuUiBhv>.Instance.SetMainMenuSelectablesInteractable(true);
      }
    }

    public override void OnScreenOpenCompleted()
    {
      base.OnScreenOpenCompleted();
      // Forces the pooled entries' layout to be recalculated right away, because their content was
      // changed when the screen opened.
      LayoutRebuilder.ForceRebuildLayoutImmediate(m_achievementPoolBhv.GetComponent<RectTransform>());
    }

    private void PopulateAchievements(ProfileInstance profileInst)
    {
      // Earlier entries are returned first, so repeated opens do not accumulate duplicates.
      RecycleAchievements();

      AchievementsMgr achievementsMgr = SingletonMonoBehaviour<AchievementsMgr>.Instance;
      IReadOnlyList<AchievementInstance> inProgressAchievements = achievementsMgr.Achievements;
      for (int i = 0; i < inProgressAchievements.Count; i++)
      {
        AchievementInstance achievementInst = inProgressAchievements[i];

        // Entries are spawned under the pool's own transform in the manager's order, so their
        // sibling order follows it until locked ones are moved.
        GameObject achievement = m_achievementPoolBhv.Spawn(m_achievementPoolBhv.transform);

        ResourceAchievement achievementResource = Singleton<ResourceDatabaseAchievement>.Instance.GetResource(achievementInst.m_defId);
        DataContextBhv dataContextBhv = achievement.GetComponent<DataContextBhv>();
        bool isLocallyUnlocked = achievementInst.IsAchievedLocally(profileInst);
        // Unlock state is checked for this profile and picks both the coloured or grey icon and
        // the title colour.
        dataContextBhv.SetSpriteValue("achievement_icon", isLocallyUnlocked ? achievementResource.m_AchievementIcon : achievementResource.m_AchievementIconGrey);
        dataContextBhv.SetStringValue("achievement_title", Singleton<Localization>.Instance.GetString(achievementResource.m_locTitleKey));
        dataContextBhv.SetStringValue("achievement_desc", Singleton<Localization>.Instance.GetString(achievementResource.m_locDescriptionKey));
        dataContextBhv.SetColorValue("achievement_title_colour", isLocallyUnlocked ? m_unlockedAchievementTitleColour : m_lockedAchievementTitleColour);

        AchievementDefinition achievementDef = SingletonMonoBehaviour<Assets.Code.Library.Library<string, AchievementDefinition>>.Instance.GetLibraryElement(achievementInst.m_defId);

        AchievementProgressType type = achievementDef.ProgressType;
        // Progress text appears only for locked achievements while a run is started. INT shows
        // "progress/target", and FLOAT rounds both values, so 2.6 of 10.0 shows "3/10". Any other
        // type shows nothing.
        if(isLocallyUnlocked || !SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
        {
          dataContextBhv.SetStringValue("progress_label", "");
        }
        else if (type == AchievementProgressType.INT)
        {
          int progress = achievementsMgr.GetAchievementProgressInt(achievementDef);
          dataContextBhv.SetStringValue("progress_label", string.Format("{0}/{1}", progress, achievementDef.TargetInt));
        }
        else if (type == AchievementProgressType.FLOAT)
        {
          float progress = achievementsMgr.GetAchievementProgressFloat(achievementDef);
          dataContextBhv.SetStringValue("progress_label", string.Format("{0}/{1}", MathUtils.RoundToInt(progress), MathUtils.RoundToInt(achievementDef.TargetFloat)));
        }
        else
        {
          dataContextBhv.SetStringValue("progress_label", "");
        }

        if(isLocallyUnlocked)
        {
          m_achievementsAdded.Add(achievement);
        }
        else
        {
          m_lockedAchievementsAdded.Add(achievement);
        }
        // Called once per achievement, after all of its resource fields have been read.
        Singleton<ResourceDatabaseAchievement>.Instance.CleanAssetReference(achievementInst.m_defId);
      }

      //Ensure locked achievements are last
      for (int i = 0; i < m_lockedAchievementsAdded.Count; i++)
      {
        m_lockedAchievementsAdded[i].transform.SetAsLastSibling();
      }
    }

    /// <summary>
    /// Returns every tracked entry to the pool and empties both lists, leaving nothing to recycle
    /// twice.
    /// </summary>
    private void RecycleAchievements()
    {
      foreach(GameObject achievement in m_achievementsAdded)
      {
        m_achievementPoolBhv.Recycle(achievement);
      }
      foreach (GameObject achievement in m_lockedAchievementsAdded)
      {
        m_achievementPoolBhv.Recycle(achievement);
      }
      m_achievementsAdded.Clear();
      m_lockedAchievementsAdded.Clear();
    }
  }
}
