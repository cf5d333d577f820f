/*
 * Runs a loot screen. The player can move every item from a loot container into the run's player
 * inventory, or close the screen, with a confirmation dialog first if valid items remain. While
 * the screen is open, a can-drive delegate on the map's vehicle control blocks driving as long as
 * the screen is on the screen stack. Take-all and exit inputs select their button when performed
 * and act when released (canceled). Every close path stops the presentation widget's coroutines,
 * invokes the push params' finished callback, then closes the screen.
 */
using Assets.Code.Analytics;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Run;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Controllers
{
  public class LootUiControllerBhv : UiScreenWidgetBhv
  {
    private const string INPUT_ACTION_TAKE_ALL_LOOT = "TakeAllLoot";
    /// <summary>
    /// Seconds that must pass after the confirmation dialog is declined before take-all input
    /// counts again, so the key release that declined it does not also take everything.
    /// </summary>
    private const float INPUT_CONFIRMATION_DIALOG_THRESHOLD = 0.25f;

    [SerializeField]
    private UiScreenBhv m_screenBhv;

    [SerializeField]
    [Tooltip("The UI container with item gameobjects.")]
    private LootInventoryItemContainerBhv m_itemContainerBhv;

    [SerializeField]
    private LootScreenWidgetBhv m_lootScreenWidget;

    [SerializeField]
    private Button m_takeAllBtn;

    [SerializeField]
    private Button m_onwardBtn;

    [SerializeField]
    private LocalizedTextTooltipBhv m_inventoryFullTooltip;

    /// <summary>
    /// Seconds to wait after skipping the presentation before the items are actually transferred.
    /// </summary>
    [SerializeField]
    private float m_takeAllDuringPresentationDelay = 0.5f;

    /// <summary>
    /// Blocks repeated ButtonTakeAll calls. It is set only when take-all interrupts a presentation,
    /// and cleared only when a partial take opens the player inventory.
    /// </summary>
    private bool m_takeAllBtnPressed;

    /// <summary>
    /// Once CloseAction sets this, ButtonClose returns early; this class never clears it.
    /// </summary>
    private bool m_closeBtnPressed;

    private PlayableDirector m_screenDirector;

    /// <summary>
    /// True while the close confirmation dialog is shown. Only the decline callback clears it,
    /// since confirming leads straight to CloseAction.
    /// </summary>
    private bool m_confirmationDialogActive;

    /// <summary>
    /// Records that the exit press began while exit was allowed. A release whose press started
    /// elsewhere, such as under the dialog, does not close the screen.
    /// </summary>
    private bool m_exitStarted;

    /// <summary>
    /// Grows every frame in Update and is reset to zero when the dialog is declined.
    /// </summary>
    private float m_timeSinceConfirmationDialogActive;

    protected override void Awake()
    {
      base.Awake();
      m_screenDirector = GetComponent<PlayableDirector>();
    }

    public override void OnScreenOpenStart()
    {
      base.OnScreenOpenStart();

      // HasInstance(false) lets the loot screen work in scenes without a map manager.
      if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
      {
        var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

        if (vehicleControl != null)
        {
          vehicleControl.RegisterCanDriveDelegate(Delegate_CanDrive);
        }
      }
    }

    public override void OnScreenCloseStart()
    {
      base.OnScreenCloseStart();
    }

    public override void OnScreenCloseCompleted()
    {
      base.OnScreenCloseCompleted();
      // Unregistering at close completion, rather than close start, keeps the vehicle gated
      // through the closing transition.
      if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
      {
        var vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();

        if (vehicleControl != null)
        {
          vehicleControl.UnregisterCanDriveDelegate(Delegate_CanDrive);
        }
      }
    }

    protected override void AddListeners()
    {
      base.AddListeners();

      // Any quantity change refreshes the take-all button and may auto-close the screen once the
      // loot is gone.
      EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
      InputSystemBhv.AddListener(INPUT_ACTION_TAKE_ALL_LOOT, HandleInputTakeAll);
      InputSystemBhv.AddListener("ExitMenu", HandleExit);
    }

    protected override void RemoveListeners()
    {
      base.RemoveListeners();
      EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
      InputSystemBhv.RemoveListener(INPUT_ACTION_TAKE_ALL_LOOT, HandleInputTakeAll);
      InputSystemBhv.RemoveListener("ExitMenu", HandleExit);
    }

    public void CheckTakeAllButtonInteractable()
    {
      // The button exists only for loot that had items when the screen opened. Showing it also
      // hides the inventory-full tooltip and re-enables the button.
      if (m_screenBhv.GetWidget<LootInventoryWidgetBhv>().OpenedWithItems)
      {
        m_takeAllBtn.gameObject.SetActive(true);
        m_inventoryFullTooltip.enabled = false;
        m_takeAllBtn.interactable = true;
      }
      else
      {
        m_takeAllBtn.gameObject.SetActive(false);
      }
    }

    private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange obj)
    {
      CheckTakeAllButtonInteractable();

      // Only while fully open: if the loot started with items but no valid ones remain (for
      // example, the last item was dragged out), the screen closes itself as a finished loot.
      if (m_screenBhv.ScreenState == UiScreenState.Open)
      {
        var lootInventoryBhv = m_screenBhv.GetWidget<LootInventoryWidgetBhv>();
        if (lootInventoryBhv.OpenedWithItems && !lootInventoryBhv.HasValidItems)
        {
          m_lootScreenWidget.StopAllCoroutines();
          (m_screenBhv.PushParams as LootUiPushParams).m_onFinished?.Invoke();
          m_screenBhv.ForceCloseScreen();
        }
      }
    }

    private void HandleInputTakeAll(string action, InputActionDelegateValues values)
    {
      // Ignored while the dialog is up, within the threshold after declining it, or when the
      // button is hidden or disabled.
      if (!m_confirmationDialogActive
        && m_timeSinceConfirmationDialogActive > INPUT_CONFIRMATION_DIALOG_THRESHOLD
        && m_takeAllBtn.gameObject.activeInHierarchy
        && m_takeAllBtn.interactable)
      {
        if (values.m_performed)
        {
          EventSystem.current.SetSelectedGameObject(m_takeAllBtn.gameObject);
        }
        if (values.m_canceled)
        {
          ButtonTakeAll();
        }
      }
    }

    private void HandleExit(string actionname, InputActionDelegateValues values)
    {
      // Exit is allowed only when the onward button is visible, no dialog is shown, and no other
      // hotkey-closeable screen is on the stack. This way a higher overlay consumes the exit key
      // first.
      if (m_onwardBtn.gameObject.activeInHierarchy && !m_confirmationDialogActive && SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostCloseableWithHotkeyScreen() == null)
      {
        if (values.m_started)
        {
          m_exitStarted = true;
        }

        if (values.m_performed && m_exitStarted)
        {
          EventSystem.current.SetSelectedGameObject(m_onwardBtn.gameObject);
        }

        if (values.m_canceled && m_exitStarted == true)
        {
          ButtonClose();
          m_exitStarted = false;
        }
      }
    }

    /// <summary>
    /// Closes the window, asking for confirmation first if loot is left behind.
    /// </summary>
    public void ButtonClose()
    {
      // A first press during the presentation only skips it; a later press closes.
      if (m_lootScreenWidget.IsPresenting())
      {
        m_lootScreenWidget.SkipPresentation();
        return;
      }

      if (m_closeBtnPressed)
      {
        return;
      }

      // Leftover valid items open a dialog. Confirming runs CloseAction, while declining clears
      // the flag and restarts the take-all input cooldown.
      if (m_itemContainerBhv.Inventory.GetValidItems().Count > 0)
      {
        m_confirmationDialogActive = true;
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
          CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
          "",
          Singleton<Localization>.Instance.GetString("loot_close_confirmation_dialog_desc_label"),
          CloseAction,
          Singleton<Localization>.Instance.GetString("loot_close_confirmation_dialog_confirm_label"),
          () =>
          {
            m_confirmationDialogActive = false;
            m_timeSinceConfirmationDialogActive = 0;
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
          },
          Singleton<Localization>.Instance.GetString("loot_close_confirmation_dialog_decline_label"),
          ScreenStackBhv.Layer.Modal
        );

        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);

        return;
      }

      CloseAction();
    }

    private void CloseAction() 
    {
      // Set before validating the push params, so further close presses are ignored even when the
      // params are invalid.
      m_closeBtnPressed = true;

      var pushParams = m_screenBhv.PushParams as LootUiPushParams;
      if (pushParams == null)
      {
        Debug.LogError($"Invalid push params \"{m_screenBhv.PushParams.GetType()}\".", gameObject);
        return;
      }

      // Stopping the presentation coroutines first keeps them from running on while the callback
      // and close happen.
      m_lootScreenWidget.StopAllCoroutines();
      pushParams.m_onFinished?.Invoke();
      m_screenBhv.ForceCloseScreen();

      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.RewardWindowEmbark);
      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
    }

    /// <summary>
    /// Moves all the loot into the player's inventory.
    /// If all of it fits, closes the container. Otherwise, outside of combat and results,
    /// opens the player inventory.
    /// </summary>
    public void ButtonTakeAll()
    {
      if (m_takeAllBtnPressed || m_screenBhv.ScreenState != UiScreenState.Open)
      {
        return;
      }

      StartCoroutine(TakeAllCoroutine());
    }

    private IEnumerator TakeAllCoroutine()
    {
      // Every child button, including onward, is disabled during the transfer. Only the
      // partial-take branch outside combat and results re-enables them.
      var buttons = GetComponentsInChildren<Button>();

      foreach (var button in buttons)
      {
        button.interactable = false;
      }

      if (m_lootScreenWidget.IsPresenting())
      {
        m_takeAllBtnPressed = true;
        m_lootScreenWidget.SkipPresentation();
        yield return new WaitForSeconds(m_takeAllDuringPresentationDelay);
      }

      var playerInventory = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;
      var itemContainer = m_itemContainerBhv.Inventory;

      // True when the whole loot fit into the player inventory. Otherwise the rest stays in the
      // container.
      var wasWholeLootTaken = playerInventory.TryTakeAllFrom(itemContainer);

      var pushParams = m_screenBhv.PushParams as LootUiPushParams;

      if (wasWholeLootTaken)
      {
        if (pushParams == null)
        {
          Debug.LogError($"Invalid push params \"{m_screenBhv.PushParams.GetType()}\".", gameObject);
          yield break;
        }
        m_lootScreenWidget.StopAllCoroutines();
        pushParams.m_onFinished?.Invoke();
        // This path uses TryCloseScreen, while the close and auto-close paths use
        // ForceCloseScreen.
        m_screenBhv.TryCloseScreen();
      }
      else
      {
        // A partial take in combat or results does nothing further here and leaves the buttons
        // disabled. Elsewhere it opens the inn inventory in the inn, otherwise the general player
        // inventory on the Items layer.
        GameModeType currentGameMode = GameModeMgr.CurrentMode;

        if (currentGameMode != GameModeType.COMBAT && currentGameMode != GameModeType.RESULTS)
        {
          if (GameModeMgr.CurrentMode == GameModeType.INN)
          {
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowInnPlayerInventory();
          }
          else
          {
            SingletonMonoBehaviour<CommonUiBhv>.Instance.TryShowPlayerInventory(InventoryItemContainerBhv.DefaultInteractivityPredicate, true, null, ScreenStackBhv.Layer.Items);
          }
          m_lootScreenWidget.OnInventoryActive();
          m_takeAllBtnPressed = false;

          SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.LOOT_INVENTORY_FULL, null);

          foreach (var button in buttons)
          {
            button.interactable = true;
          }
        }
      }

      // A default EventReference is null, so the extra sound plays only when the loop finds one.
      // In the inn, the first valid item whose material has an inn take-all sound supplies it, and
      // the loop stops there.
      EventReference takeAllItemReward = new EventReference();

      // The scan runs after the transfer, reading the container's slots as they are by then.
      for (int i = 0; i < itemContainer.GetNumberOfTotalSlots(); i++)
      {
        var item = itemContainer.GetItem(i);
        if (item.IsValid())
        {
          var itemDefinition = item.GetItemDefinition();
          var itemData = Singleton<ResourceDatabaseItem>.Instance.GetResource(itemDefinition.m_id);
          if (itemData.m_materialType.GetSelection().m_hasInnTakeAllSfx && GameModeMgr.CurrentMode == GameModeType.INN)
          {
            takeAllItemReward = AudioPathUtils.MakeRewardItemEvent(itemDefinition, false, itemData);
            break;
          }
        }
      }
      if (!takeAllItemReward.IsNull)
      {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(takeAllItemReward);
      }
      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.RewardWindowTakeAll);

      // Even if there is no more room, we call this event,
      // because all items still got auto-looted successfully.
      EventInventoryAutoLootDone.Trigger(itemContainer, playerInventory);

      // Analytics are reported only with valid push params. The whole-loot path has already
      // stopped before this point when they are missing.
      if (pushParams == null)
      {
        Debug.LogError($"Invalid push params \"{m_screenBhv.PushParams.GetType()}\".", gameObject);
        yield break;
      }
      SingletonMonoBehaviour<AnalyticsBhv>.Instance.OnInventoryAddComplete(pushParams.m_reason.ToString(), pushParams.m_heroDied);
    }

    /// <summary>
    /// Shows the player inventory and the character sheet
    /// with the first character in the player's party selected.
    /// </summary>
    public void ButtonEquipItems()
    {
      IReadOnlyList<uint> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
      // With an empty party nothing opens, but the click sound still plays.
      if (partyActors.Count > 0)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.TryShowPlayerInventory(InventoryItemContainerBhv.DefaultInteractivityPredicate, true, null, ScreenStackBhv.Layer.Items);
        m_lootScreenWidget.OnInventoryActive();
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowCharacterSheet(CharacterSheetUiBhv.Tab.Skills, partyActors[0], true, false);
      }
      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
    }

    public void OnTakeAllButtonHover()
    {
      // This only restarts when the director currently holds the looping timeline. Evaluate
      // applies time zero before Play resumes from it.
      if (m_screenDirector.playableAsset == m_lootScreenWidget.GetLoopingTimeline())
      {
        m_screenDirector.time = 0;
        m_screenDirector.Evaluate();
        m_screenDirector.Play();
      }
    }

    public void OnInventoryButtonPressed()
    {
      SingletonMonoBehaviour<CommonUiBhv>.Instance.TogglePlayerInventory();
    }

    public void OnCharacterSheetButtonPressed()
    {
      SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleCharacterSheetWithDefault(CharacterSheetUiBhv.Tab.Skills, true, false);
    }

    private bool Delegate_CanDrive()
    {
      // Driving is allowed only while this screen's GameObject is absent from the screen stack,
      // whatever its open or closing state.
      return !SingletonMonoBehaviour<ScreenStackBhv>.Instance.ContainsInstance(m_screenBhv.gameObject);
    }

    protected override void Update()
    {
      base.Update();

      m_timeSinceConfirmationDialogActive += Time.deltaTime;
    }
  }
}
