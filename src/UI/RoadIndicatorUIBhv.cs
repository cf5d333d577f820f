/*
 * Drives one clickable road choice at a map intersection. Init binds it to a destination node, the
 * node it leaves from, and its option index and count, which fix its arrow and layout slot.
 * SetTriggered refreshes the reveal, route and doom markers, registers event and input listeners
 * and fades the icons in. Pointer presses, the steering axis, the per-direction input actions and
 * "Move" all set one held flag. Update counts hold time and calls OnClick at the threshold, which
 * raises EventRoadIntersectionOptionSelected. Every listening indicator reacts: the chosen one
 * plays narration and a confirm timeline, the rest fade out, and all stop listening.
 */
#nullable disable
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.Minimap;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System.Collections;
using System.Collections.Generic;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
  /// <summary>
  /// The pointer handlers and the input-action handlers both drive the same held flag and hover
  /// timeline, so mouse and other input share one hold-to-confirm flow.
  /// </summary>
  public class RoadIndicatorUIBhv : UiBaseBhv, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
  {
    /// <summary>
    /// Receives the node_title and node_desc strings, while sprite and colour bindings go through
    /// m_dataContext.
    /// </summary>
    [SerializeField] private Assets.Code.Data.DataContextBhv m_dataContextBhv;
    [SerializeField] private Canvas m_rootCanvas;
    [SerializeField] private DataContextBhv m_dataContext;
    [SerializeField] private GameObject m_indicatorBg;
    [SerializeField] private GameObject m_revealedGObj;
    [SerializeField] private GameObject m_hiddenGObj;
    [SerializeField] private GameObject m_highlight;
    [SerializeField] private GameObject m_candleObj;
    [SerializeField] private GameObject m_doomObj;
    [SerializeField] private Image m_routeImage;
    [SerializeField] private RectTransform m_titleContainer;
    [SerializeField] private ContentSizeFitterWithMax m_descContentSizeFitter;
    [SerializeField] private GameObject m_leftDirectionObj;
    [SerializeField] private GameObject m_forwardDirectionObj;
    [SerializeField] private GameObject m_rightDirectionObj;
    [SerializeField] private float m_heightOffset = 300f;
    [SerializeField] private PlayableDirector m_playableDirector;
    [SerializeField] private PlayableAsset m_hoverTimeline;
    [SerializeField] private PlayableAsset m_confirmTimeline;
    [SerializeField] private PlayableDirector m_fillPlayableDirector;
    [SerializeField] private Image m_fillImage;
    [SerializeField] private float m_appearDist = 13f;
    [SerializeField] private float m_disappearDist = 5f;
    [SerializeField] private float m_descMaxWidthPadding = 10f;
    [SerializeField] private Sprite m_defaultBackgroundSprite;
    [Header("Positioning")]
    [SerializeField] private List<Vector3> m_threeDirectionIntersectionPositions;
    /// <summary>
    /// Indexed 0 = left, 1 = right when the intersection has two options.
    /// </summary>
    [SerializeField] private List<Vector3> m_twoDirectionIntersectionPositions;
    [Header("Audio")]
    [SerializeField] private FMODUnity.EventReference m_hoverLoopSfxEventRef;
    [SerializeField] private FMODUnity.EventReference m_holdSfxEventRef;
    [SerializeField] private FMODUnity.EventReference m_confirmSfxEventRef;
    private IndicatorDirection m_indicatorDirection = IndicatorDirection.None;
    private MinimapIcon m_icon;
    /// <summary>
    /// 1 shows the revealed graphics and 0 shows the hidden ones; UpdateIconsAlphas crossfades
    /// between them with this value.
    /// </summary>
    private LerpedValue<float> m_revealedAlpha;
    private LerpedValue<float> m_highlightAlpha;
    private bool m_revealed;
    private NodeType m_nodeType;
    /// <summary>
    /// Stays -1 until Init reads the tile's index in its row; OnClick sends it in the selection
    /// event.
    /// </summary>
    private int m_nodeIndexInRow = -1;
    private RouteDefinition m_routeDef;
    private int m_intersectionOptionIndex;
    private RectTransform m_rectTransform;
    private Vector3 m_target;
    private bool m_triggered;
    private LerpedValue<float> m_iconsAlpha;
    private MapObjectNode m_fromNode;
    private MapObjectNode m_indicatorNode;
    private bool m_hoverable;
    private int m_numOptions;
    private bool m_indicatorHeld = false;
    private bool m_pointerDown = false;
    /// <summary>
    /// The 1.25 default is replaced in Awake by a value derived from the fill timeline's length.
    /// </summary>
    private float m_upgradeHoldTime = 1.25f;
    private float m_holdTime = 0f;
    private const float TOOLTIP_ENABLED_ALPHA_VALUE = 0.988f;
    /// <summary>
    /// Negated steering axis, so a positive value means the left indicator should be held and a
    /// negative one the right.
    /// </summary>
    private float m_turnMult = 0f;
    /// <summary>
    /// Shared list supplied by SetTriggered; while it is null, no other indicator can block this
    /// one from being held.
    /// </summary>
    private IReadOnlyList<RoadIndicatorUIBhv> m_activeRoadIndicators;
    public bool IsHeld { get { return m_indicatorHeld; } }

    protected override void Awake()
    {
      base.Awake();
      // The indicator starts fully transparent and only appears once FadeInIcons raises the icon
      // alpha.
      GameObjectUtils.SetAlpha(this.gameObject, 0.0f);

      float holdHoldTime = (float)m_fillPlayableDirector.playableAsset.duration;
      // Confirmation fires at 90% of the fill animation; for example, a 2 second fill timeline
      // gives a 1.8 second hold threshold.
      m_upgradeHoldTime = holdHoldTime * 0.9f;
    }

    public void Init(MapObjectNode node, MapObjectNode fromNode, int intersectionOptionIndex, Vector3 target, int numOptions)
    {
      // State is reset here as well as in OnRecycle, so a reused instance starts hidden, unheld
      // and hoverable.
      GameObjectUtils.SetAlpha(this.gameObject, 0.0f);
      m_revealed = false;
      m_triggered = false;
      m_rectTransform = GetComponent<RectTransform>();
      m_target = target;
      m_pointerDown = false;
      m_indicatorHeld = false;
      m_hoverable = true;

      m_numOptions = numOptions;

      m_fromNode = fromNode;
      m_indicatorNode = node;

      // Toggle direction indicator visibility and assignment...
      if(numOptions == 3)
      {
        // With three options, index 0, 1 and 2 map to left, forward and right; any other index
        // leaves every arrow hidden and the direction None.
        m_leftDirectionObj.SetActive(intersectionOptionIndex == 0);
        m_forwardDirectionObj.SetActive(intersectionOptionIndex == 1);
        m_rightDirectionObj.SetActive(intersectionOptionIndex == 2);
        switch(intersectionOptionIndex)
        {
          case 0:
            m_indicatorDirection = IndicatorDirection.Left;
            break;

          case 1:
            m_indicatorDirection = IndicatorDirection.Forward;
            break;

          case 2:
            m_indicatorDirection = IndicatorDirection.Right;
            break;

          default:
            m_indicatorDirection = IndicatorDirection.None;
            break;
        }
      }
      else if(numOptions == 2)
      {
        // With two options, index 0 is left and 1 is right; the forward arrow is never shown.
        m_leftDirectionObj.SetActive(intersectionOptionIndex == 0);
        m_forwardDirectionObj.SetActive(false);
        m_rightDirectionObj.SetActive(intersectionOptionIndex == 1);
        switch(intersectionOptionIndex)
        {
          case 0:
            m_indicatorDirection = IndicatorDirection.Left;
            break;

          case 1:
            m_indicatorDirection = IndicatorDirection.Right;
            break;

          default:
            m_indicatorDirection = IndicatorDirection.None;
            break;
        }
      }
      else
      {
        // Any other option count gets no arrow and direction None, so Update leaves its position
        // alone and steering never selects it.
        m_leftDirectionObj.SetActive(false);
        m_forwardDirectionObj.SetActive(false);
        m_rightDirectionObj.SetActive(false);
        m_indicatorDirection = IndicatorDirection.None;
      }

      MinimapMgrBhv minimapMgr = MapMgrBhv.Instance.GetMinimapMgr();

      float fadeInTime = minimapMgr.GetFadeInTime();
      float colorChangeTime = minimapMgr.GetColorChangeTime();

      // Initialise the minimap icons
      m_icon = node.GetTileNode().GetMinimapIcon();

      // Icon and highlight alphas start at 0 and stay there until FadeInIcons or HighlightIn set a
      // new target.
      m_iconsAlpha = new LerpedValue<float>(0f, 0f, fadeInTime);

      m_highlightAlpha = new LerpedValue<float>(0f, 0f, fadeInTime);
      m_revealedAlpha = new LerpedValue<float>(1f, 1f, colorChangeTime);

      // The candle marker appears only when the destination tile has loot rewards.
      m_candleObj.SetActive(node.GetTileNode().HasLootRewards());
      SetDoomObject();
      SetRouteDef();

      // Not animated, so the revealed/hidden crossfade snaps straight to the icon's current state.
      SetRevealed(m_icon.IsRevealed(), false);

      NodeType nodeType = node.GetNodeType();
      m_dataContext.SetSpriteValue("node_sprite", MapMgrBhv.Instance.GetNodeIcon(nodeType));
      m_dataContext.SetColorValue("threat_colour", MapMgrBhv.Instance.GetMinimapMgr().GetLowThreatColor());

      UpdateIconsAlphas();

      // Cached from the node for the hover event and the log; GetNodeType instead reads from the
      // minimap icon.
      m_nodeType = node.GetNodeType();
      m_nodeIndexInRow = node.GetTileNode().GetIndexInRow();
      m_intersectionOptionIndex = intersectionOptionIndex;
    }

    /// <summary>
    /// Shows the doom marker when a run exists, at least one node has been reached, and the next
    /// count applies doom effects; for example, NodeCount 4 asks about count 5.
    /// </summary>
    private void SetDoomObject()
    {
      bool doom = false;

      if(RunBhv.HasInstance(false) &&
        RunBhv.Instance.RunManager.NodeCount > 0 &&
        RunBhv.Instance.RunManager.GetDoesNodeCountApplyNodeDoomEffects(RunBhv.Instance.RunManager.NodeCount + 1))
      {
        doom = true;
      }

      m_doomObj.SetActive(doom);
    }

    /// <summary>
    /// Takes the route from the direct minimap link between the from-node and this node. If there
    /// is no link, it uses the first link in the row that starts at an icon of the last reached
    /// node type, approaches this icon and is revealed. An unrevealed or missing link leaves the
    /// route null.
    /// </summary>
    private void SetRouteDef()
    {
      MinimapRow row = MapMgrBhv.Instance.GetMinimapMgr().GetCurrentMinimapRow();
      MinimapLink link = row.GetLink(m_fromNode, m_indicatorNode);

      m_routeDef = null;

      if(link != null)
      {
        if(link.IsRevealed())
          m_routeDef = link.RouteDef;
      }
      else
      {
        foreach(MinimapLink l in row.GetLinks())
        {
          if(l.FromIcon.GetNodeType() == RunBhv.Instance.RunManager.LastReachedNodeType &&
            l.ApproachingIcon == m_icon &&
            l.IsRevealed())
          {
            m_routeDef = l.RouteDef;
            break;
          }
        }
      }

      // A null route is looked up as RouteType.SIZE, so only a SAFE route hides the badge; unknown
      // routes still show the image returned for SIZE.
      RouteType routeType = m_routeDef != null ? m_routeDef.m_RouteType : RouteType.SIZE;
      if(routeType == RouteType.SAFE)
        m_routeImage.transform.parent.gameObject.SetActive(false);
      else
      {
        m_routeImage.transform.parent.gameObject.SetActive(true);
        Image img = MapMgrBhv.Instance.GetMinimapMgr().GetRouteTypeImage(routeType);
        m_routeImage.sprite = img.sprite;
        m_routeImage.color = img.color;
      }
    }

    protected override void Update()
    {
      base.Update();

      // While the game is paused, hold timing, repositioning and alpha lerps all freeze.
      if(Time.timeScale == 0)
        return;

      // The steering axis is only read while the active input device equals the enum's default
      // value.
      if(InputSystemBhv.Instance.ActiveInputDevice == default(InputSystemBhv.InputDevice))
      {
        m_turnMult = -InputSystemBhv.Instance.GetAxis("Steering");

        // Only run if we're a directional indicator and the pointer isn't down...
        if (!m_pointerDown && (m_indicatorDirection == IndicatorDirection.Left || m_indicatorDirection == IndicatorDirection.Right))
        {
          // Only run if we are hoverable
          if (m_hoverable)
          {
            // Figure out what our target direction is...
            bool desiredHovered = (m_indicatorDirection == IndicatorDirection.Left) ? (m_turnMult > 0) : (m_turnMult < 0);
            if (desiredHovered != m_indicatorHeld &&
              !CommonUiBhv.Instance.IsCharacterSheetOpen &&
              !CommonUiBhv.Instance.IsTokenReferenceViewActive &&
              !CommonUiBhv.Instance.IsStageCoachSheetActive)
            {
              if (desiredHovered)
                InputSelectionHeld();
              else
                InputSelectionCancel();
            }
          }
        }
      }

      // Update the click-hold functionality
      if (m_indicatorHeld)
      {
        // Hold audio starts on the first held frame, while the timer is still 0.
        if (m_holdTime == 0)
          AudioParamUtils.StartClickToHoldAudio(m_holdSfxEventRef);
        m_holdTime += Time.deltaTime;
      }
      else
      {
        // Whenever nothing holds the indicator, the hold sound is stopped and the timer restarts
        // from 0.
        AudioParamUtils.StopClickToHoldAudio(m_holdSfxEventRef);
        m_holdTime = 0;
      }

      if (m_holdTime >= m_upgradeHoldTime)
      {
        // Clearing the flag and timer after OnClick makes the selection fire once; the selection
        // event handler then also makes the indicator unhoverable.
        OnClick();
        m_indicatorHeld = false;
        m_holdTime = 0;
      }

      if(m_numOptions == 3)
      {
        if (m_indicatorDirection == IndicatorDirection.Left)
        {
          // The position is reassigned every frame from the serialized lists, so the indicator
          // stays pinned to its slot.
          m_rectTransform.anchoredPosition = m_threeDirectionIntersectionPositions[0];
        }
        else if(m_indicatorDirection == IndicatorDirection.Forward)
        {
          m_rectTransform.anchoredPosition = m_threeDirectionIntersectionPositions[1];
        }
        else if(m_indicatorDirection == IndicatorDirection.Right)
        {
          m_rectTransform.anchoredPosition = m_threeDirectionIntersectionPositions[2];
        }
      }
      else if(m_numOptions == 2)
      {
        if(m_indicatorDirection == IndicatorDirection.Left)
        {
          m_rectTransform.anchoredPosition = m_twoDirectionIntersectionPositions[0];
        }
        else if(m_indicatorDirection == IndicatorDirection.Right)
        {
          m_rectTransform.anchoredPosition = m_twoDirectionIntersectionPositions[1];
        }
      }

      // m_icon is null before Init, so lerps and alphas are skipped until the indicator is bound.
      if(m_icon != null)
      {
        m_iconsAlpha.Update(Time.deltaTime);
        m_highlightAlpha.Update(Time.deltaTime);
        m_revealedAlpha.Update(Time.deltaTime);

        UpdateIconsAlphas();

        // Unrevealed indicators rewrite the placeholder text every frame, which keeps it current
        // without a language listener.
        if(!m_revealed)
          PopulateUnknown();
      }

      // Keeps the description no wider than the title plus padding; a 200 wide title with padding
      // 10 gives 210. The layout refreshes only when that width changes.
      if(m_descContentSizeFitter.MaxWidth != m_titleContainer.rect.width + m_descMaxWidthPadding)
      {
        m_descContentSizeFitter.MaxWidth = m_titleContainer.rect.width + m_descMaxWidthPadding;
        UiUtils.RefreshContentFitter(GetComponent<RectTransform>());
      }
    }

    public bool IsTriggered()
    {
      return m_triggered;
    }

    /// <summary>
    /// Needs Init first, since it reads m_icon. Reveal, route and doom state are refreshed here
    /// because they may have changed since Init.
    /// </summary>
    public void SetTriggered(IReadOnlyList<RoadIndicatorUIBhv> activeRoadIndicators)
    {
      m_activeRoadIndicators = activeRoadIndicators;

      SetRevealed(m_icon.IsRevealed(), false);
      SetRouteDef();
      SetDoomObject();

      // Both timelines are rewound so a reused indicator does not start mid-hover or mid-confirm.
      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_confirmTimeline);
      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_hoverTimeline);

      StopAndResetFillDirector();

      m_triggered = true;
      m_hoverable = true;
      // These listeners are removed again when any option is selected or when the indicator is
      // recycled.
      AddListeners();
      FadeInIcons();
    }

    public void PopulateUnknown()
    {
      m_dataContextBhv.SetStringValue("node_title", Localization.Instance.GetString("road_indicator_unknown_title", true));
      m_dataContextBhv.SetStringValue("node_desc", Localization.Instance.GetString("road_indicator_unknown_desc", true));
    }

    public void OnRecycle()
    {
      // Stops the fill and both sounds and clears selection state so the pooled instance holds no
      // active audio or listeners.
      StopAndResetFillDirector();
      RemoveListeners();
      AudioParamUtils.StopClickToHoldAudio(m_holdSfxEventRef);
      AudioMgr.Instance.Stop(m_hoverLoopSfxEventRef, true);
      m_revealed = false;
      m_triggered = false;
      m_indicatorDirection = IndicatorDirection.None;
      m_hoverable = true;
      m_routeImage.transform.parent.gameObject.SetActive(false);
    }

    private void UpdateIconsAlphas()
    {
      // While the confirm timeline plays it controls the visuals, so the lerped alphas are not
      // applied over it.
      if(m_playableDirector.playableAsset == m_confirmTimeline && PlayableDirectorUtil.IsPlaying(m_playableDirector))
        return;

      float iconsAlpha  = m_iconsAlpha.GetValue();
      GameObjectUtils.SetAlpha(this.gameObject, iconsAlpha);

      float revealedAlpha = m_revealedAlpha.GetValue();
      // Crossfade example: icon alpha 0.8 and revealed 0.25 give the revealed part 0.2 and the
      // hidden part 0.6.
      GameObjectUtils.SetAlpha(m_revealedGObj, iconsAlpha * revealedAlpha);
      GameObjectUtils.SetAlpha(m_hiddenGObj, iconsAlpha * (1f - revealedAlpha));

      // The highlight is also scaled by the icon alpha, so it fades out together with the whole
      // indicator.
      GameObjectUtils.SetAlpha(m_highlight, iconsAlpha * m_highlightAlpha.GetValue());
    }

    private void OnRevealedChange(bool revealed)
    {
      SetRevealed(revealed, true);
    }

    private void SetRevealed(bool revealed, bool animate)
    {
      m_revealed = revealed;

      float revealedAlpha = 1;

      NodeType nodeType = GetNodeType();

      if (!revealed)
      {
        revealedAlpha = 0;
      }
      else
      {
        string subtype = GetNodeSubType();
        // The description key is the node type's key, with "_" and the subtype appended when a
        // subtype exists.
        string descKey = GetNodeType().m_roadIndicatorDescKey;
        if(!string.IsNullOrEmpty(subtype))
          descKey += "_" + subtype;

        m_dataContextBhv.SetStringValue("node_title", Localization.Instance.GetString(nodeType.m_roadIndicatorNameKey, true));
        m_dataContextBhv.SetStringValue("node_desc", Localization.Instance.GetString(descKey, true));
      }

      Sprite bg = MapMgrBhv.Instance.GetNodeBackground(nodeType);

      // Unrevealed nodes, or node types without their own background, use the default sprite.
      if (bg == null || !m_revealed)
        bg = m_defaultBackgroundSprite;

      m_dataContext.SetSpriteValue("node_background", bg);

      // Animated changes lerp over the minimap colour-change time; otherwise both current and
      // target values snap.
      if (animate)
        m_revealedAlpha.ResetTo(revealedAlpha, MapMgrBhv.Instance.GetMinimapMgr().GetColorChangeTime());
      else
        m_revealedAlpha.Reset(revealedAlpha, revealedAlpha);
    }

    /// <summary>
    /// Maps a direction to its input action name; None gives null.
    /// </summary>
    private static string GetInputActionNameForDirection(IndicatorDirection direction)
    {
      switch(direction)
      {
        case IndicatorDirection.Left:
          return "RouteSelectionLeft";

        case IndicatorDirection.Right:
          return "RouteSelectionRight";

        case IndicatorDirection.Forward:
          return "RouteSelectionForward";

        default:
          return null;
      }
    }

    public void AddListeners()
    {
      EventManager.AddListener<EventRoadIntersectionOptionSelected>(Handle_EventRoadIntersectionOptionSelected);
      EventManager.AddListener<EventLanguageFallbacksSet>(Handle_EventLanguageFallbacksSet);

      m_icon.AddRevealedListener(OnRevealedChange);

      // The forward indicator also listens to "Move", so moving forward can hold it.
      if(m_indicatorDirection == IndicatorDirection.Forward)
        InputSystemBhv.AddListener("Move", HandleInputSelectionHeld);

      InputSystemBhv.AddListener(GetInputActionNameForDirection(m_indicatorDirection), HandleInputSelection);
    }

    public void RemoveListeners()
    {
      EventManager.RemoveListener<EventRoadIntersectionOptionSelected>(Handle_EventRoadIntersectionOptionSelected);
      EventManager.RemoveListener<EventLanguageFallbacksSet>(Handle_EventLanguageFallbacksSet);

      m_icon.RemoveRevealedListener(OnRevealedChange);

      if(m_indicatorDirection == IndicatorDirection.Forward)
        InputSystemBhv.RemoveListener("Move", HandleInputSelectionHeld);

      InputSystemBhv.RemoveListener(GetInputActionNameForDirection(m_indicatorDirection), HandleInputSelection);
    }

    /// <summary>
    /// Only revealed text needs refreshing here; unrevealed text is rewritten every Update.
    /// </summary>
    private void Handle_EventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
    {
      if(m_revealed)
        SetRevealed(m_revealed, false);
    }

    private void HandleInputSelectionHeld(string action, InputActionDelegateValues values)
    {
      // Ignored while the character sheet is open or the controller is the active device. Only a
      // positive Move axis starts a hold, and a cancel ends it.
      if (CommonUiBhv.Instance.IsCharacterSheetOpen || InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
        return;

      if (m_hoverable)
      {
        if(values.m_performed)
        {
          float forwardValue = InputSystemBhv.Instance.GetAxis("Move");
          if(forwardValue > 0)
            InputSelectionHeld();
        }
        else if(values.m_canceled)
          InputSelectionCancel();
      }
    }

    /// <summary>
    /// A performed action starts the hold and a canceled one ends it, unless the indicator is not
    /// hoverable or an overlay screen is active.
    /// </summary>
    private void HandleInputSelection(string actionname, InputActionDelegateValues values)
    {
      if (CommonUiBhv.Instance.IsCharacterSheetOpen)
        return;

      if (m_hoverable &&
        !CommonUiBhv.Instance.IsCharacterSheetActive &&
        !CommonUiBhv.Instance.IsTokenReferenceViewActive &&
        !CommonUiBhv.Instance.IsStageCoachSheetActive &&
        !CommonUiBhv.Instance.IsInventoryActive)
      {
        if (values.m_performed)
          InputSelectionHeld();
        else if (values.m_canceled)
          InputSelectionCancel();
      }
    }

    private void InputSelectionHeld()
    {
      // Refuses to start while any indicator in the shared list is already held, so two choices
      // cannot fill at once.
      if (IsActiveRoadIndicatorHeld())
        return;

      m_indicatorHeld = true;

      // The fill timeline shows hold progress, while the hover timeline is held on its last frame
      // through Hold extrapolation.
      m_fillPlayableDirector.Play();

      m_playableDirector.extrapolationMode = DirectorWrapMode.Hold;
      m_playableDirector.Play(m_hoverTimeline);

      HighlightIn();
      if (m_revealed)
        EventRoadIndicatorHover.Trigger(m_nodeType);
      else
        EventRoadIndicatorHover.Trigger(NodeType.UNKNOWN);
    }

    private void InputSelectionCancel()
    {
      // Clearing the flag lets Update stop the hold sound and reset the timer on the next frame.
      m_indicatorHeld = false;

      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_hoverTimeline);
      m_playableDirector.Stop();
      EventRoadIndicatorHover.Trigger(null);

      StopAndResetFillDirector();

      HighlightOut();
    }

    /// <summary>
    /// Every listening indicator receives this event: all become unhoverable and drop any hold. The
    /// matching option plays narration and the confirm animation, the others fade out, and each
    /// then unsubscribes.
    /// </summary>
    private void Handle_EventRoadIntersectionOptionSelected(EventRoadIntersectionOptionSelected obj)
    {
      m_hoverable = false;
      m_indicatorHeld = false;

      if(obj.m_IntersectionOptionIndex == m_intersectionOptionIndex)
      {
        PlayRouteSelectedNarration();
        StartCoroutine(DelayedFadeOut());
      }
      else
        FadeOutIcons();

      RemoveListeners();
    }

    private IEnumerator DelayedFadeOut()
    {
      // The short wait comes before the confirm animation; the fill is forced to its end so the
      // bar reads as complete.
      yield return new WaitForSeconds(0.25f);

      m_playableDirector.extrapolationMode = DirectorWrapMode.None;

      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_hoverTimeline);
      m_playableDirector.Stop();

      PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_fillPlayableDirector);

      // Subscribing before Play, with extrapolation None, lets the director stop at the timeline's
      // end and raise stopped.
      m_playableDirector.stopped += OnConfirmTimelineComplete;
      m_playableDirector.Play(m_confirmTimeline);
    }

    private void OnConfirmTimelineComplete(PlayableDirector director)
    {
      // Unsubscribing makes this run once per confirmation. The icon alpha target is set to 0 at
      // once so UpdateIconsAlphas keeps the indicator hidden.
      m_playableDirector.stopped -= OnConfirmTimelineComplete;

      GameObjectUtils.SetAlpha(this.gameObject, 0f);
      m_iconsAlpha.ResetTo(0, 0);

      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_confirmTimeline);
      m_playableDirector.Stop();
    }

    public void OnClick()
    {
      RedDebug.Log(
          TextBasedEditorPrefsBaseType.INTERSECTION_TAG,
          $"Selecting node choice [{m_intersectionOptionIndex}-{m_nodeType}]");

      // Sends the row index and option index; this indicator's own handler then treats it as the
      // chosen option.
      EventRoadIntersectionOptionSelected.Trigger(m_nodeIndexInRow, m_intersectionOptionIndex);

      AudioMgr.Instance.Play(m_confirmSfxEventRef);
      AudioParamUtils.StopClickToHoldAudio(m_holdSfxEventRef);
      AudioMgr.Instance.Stop(m_hoverLoopSfxEventRef, true);
    }

    /// <summary>
    /// These accessors read through m_icon, so they require Init.
    /// </summary>
    public NodeType GetNodeType()
    {
      return m_icon.GetNodeType();
    }

    public string GetNodeSubType()
    {
      return m_icon.GetNodeSubType();
    }

    public bool IsRevealed()
    {
      return m_icon.IsRevealed();
    }

    public void FadeInIcons()
    {
      // The duration scales with the remaining distance; from 0.4 with a 0.5 s fade time, reaching
      // 1 takes 0.3 s.
      m_iconsAlpha.ResetTo(1, (1-m_iconsAlpha.GetValue()) * MapMgrBhv.Instance.GetMinimapMgr().GetFadeInTime());
    }

    public void FadeOutIcons()
    {
      // Fading out from a partial value takes a matching share of the full time, so the speed
      // stays constant.
      m_iconsAlpha.ResetTo(0, m_iconsAlpha.GetValue() * MapMgrBhv.Instance.GetMinimapMgr().GetFadeInTime());
    }

    public void HighlightIn()
    {
      m_highlightAlpha.ResetTo(1, (1-m_highlightAlpha.GetValue()) * MapMgrBhv.Instance.GetMinimapMgr().GetFadeInTime());
      AudioMgr.Instance.Play(m_hoverLoopSfxEventRef);
    }

    public void HighlightOut()
    {
      m_highlightAlpha.ResetTo(0, m_highlightAlpha.GetValue() * MapMgrBhv.Instance.GetMinimapMgr().GetFadeInTime());
      AudioMgr.Instance.Stop(m_hoverLoopSfxEventRef, true);
    }

    public float GetDistance2D(Vector2 pos)
    {
      // Distance is measured on the horizontal XZ plane, ignoring height.
      return Vector2Utils.Distance(transform.position.ToXZ(), pos);
    }

    public Vector2 GetPosition2D()
    {
      return transform.position.ToXZ();
    }

    /// <summary>
    /// Hover plays the same timeline, highlight and event as an input hold, but does not start the
    /// fill.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
      if (m_hoverable)
      {
        m_playableDirector.extrapolationMode = DirectorWrapMode.Hold;
        m_playableDirector.Play(m_hoverTimeline);
        HighlightIn();
        if (m_revealed)
          EventRoadIndicatorHover.Trigger(m_nodeType);
        else
          EventRoadIndicatorHover.Trigger(NodeType.UNKNOWN);
      }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // The hover timeline is stopped only if it is the current asset, so a running confirm
      // timeline is not cut off.
      if (m_playableDirector.playableAsset == m_hoverTimeline)
      {
        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, m_hoverTimeline);
        m_playableDirector.Stop();
      }

      HighlightOut();
      EventRoadIndicatorHover.Trigger(null);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      if (IsActiveRoadIndicatorHeld())
        return;

      // Set even when not hoverable; this flag blocks steering-driven holds in Update until the
      // pointer is released.
      m_pointerDown = true;

      if (m_hoverable)
      {
        m_indicatorHeld = true;
        m_fillPlayableDirector.Play();
      }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      m_pointerDown = false;
      // Releasing always drops the hold, so Update resets the timer before it can reach the
      // threshold.
      m_indicatorHeld = false;

      if (m_hoverable)
        StopAndResetFillDirector();
    }

    /// <summary>
    /// True when any indicator in the shared list is held; false when the list has not been
    /// supplied yet.
    /// </summary>
    private bool IsActiveRoadIndicatorHeld()
    {
      if(m_activeRoadIndicators != null)
      {
        foreach(RoadIndicatorUIBhv rib in m_activeRoadIndicators)
        {
          if(rib.IsHeld)
            return true;
        }
      }

      return false;
    }

    public void StopAndResetFillDirector()
    {
      PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_fillPlayableDirector);
      m_fillPlayableDirector.Stop();
    }

    /// <summary>
    /// Uses the route's override narration tags when present. Otherwise it uses the route type
    /// name, plus "generic" for any route that is not SAFE. With no known route the single tag is
    /// "unscouted".
    /// </summary>
    private void PlayRouteSelectedNarration()
    {
      List<string> narrationTags = new List<string>();
      if (m_routeDef != null)
      {
        RouteType routeType = m_routeDef.m_RouteType;
        if (!m_routeDef.m_OverrideNarrationTags.IsNullOrEmpty())
        {
          narrationTags.AddRange(m_routeDef.m_OverrideNarrationTags);
        }
        else
        {
          string routeTag = routeType.GetName();
          narrationTags.Add(routeTag);

          if (routeType != RouteType.SAFE)
          {
            narrationTags.Add("generic");
          }
        }
      }
      else
      {
        narrationTags.Add("unscouted");
      }
      NarrationMgr.Instance.Queue(NarrationType.INTERSECTION_ROUTE_SELECTED, narrationTags);
    }

    /// <summary>
    /// None marks an indicator that is not at a two- or three-way intersection, or has been
    /// recycled.
    /// </summary>
    public enum IndicatorDirection
    {
      Left,
      Forward,
      Right,
      None
    }
  }
}
