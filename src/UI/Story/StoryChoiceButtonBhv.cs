/*
 * Drives one actor's portrait button on the story screen, from setup through hover and
 * hold-to-select to affinity feedback. Init binds the button to an actor guid, starts async loads
 * of three portrait sprites into the data context, looks for a quirk condition and subscribes to
 * events; the button stays non-hoverable until a CHOOSE story state builds its previews and bark
 * text and turns hovering on. Holding the left mouse button or the controller Interact action
 * builds up time in Update until OnChoiceSelected fires EventSelectStoryChoice, and each
 * subscribed button then locks itself. Three lerped values (portrait colour, glow colour,
 * relationship alpha) are retargeted by the public show/clear methods and applied every frame.
 * OnDestroy unsubscribes and releases the sprite references Init loaded.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.Story.Events;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.TextEffects;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Story
{
  /// <summary>
  ///   Attach me to the story choice button.
  ///   This prefab is used for HERO/FRIENDLY/ENEMY choices
  /// </summary>
  public class StoryChoiceButtonBhv : MonoBehaviour,
                                      IPointerDownHandler,
                                      IPointerUpHandler,
                                      IPointerClickHandler,
                                      IIsPresenting,
                                      ISelectHandler,
                                      IDeselectHandler,
                                      ICancelHandler,
                                      IPointerEnterHandler,
                                      IPointerExitHandler,
                                      IActorInfoUI
  {
    /// <summary>
    /// Seconds a hold must last before selection; Update also divides the held time by it for the
    /// fill, so 0.25 s of a 1.0 s hold shows a quarter-filled ring.
    /// </summary>
    [SerializeField]
    private float m_holdToSelectTime = 1.0f;

    /// <summary>
    /// Alpha forced onto the positive or negative colour in ShowAlignment, so the glow stays
    /// translucent whatever those shared colours carry.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float m_heroGlowAlpha = 0.25f;

    /// <summary>
    /// Fade duration shared by all three lerped values, both when Awake creates them and on every
    /// Reset.
    /// </summary>
    [SerializeField]
    private float m_darkenTime = 0.75f;

    /// <summary>
    /// Portrait colour Darken fades towards; Lighten fades back to white.
    /// </summary>
    [SerializeField]
    private Color m_darkenColour = new Color32(92, 92, 92, 255);

    /// <summary>
    /// Bark top padding used when the actor's choice has no quirk; the quirk padding below replaces
    /// it so the bark clears the quirk container.
    /// </summary>
    [SerializeField]
    private int m_barkTopPadding = 32;
    [SerializeField]
    private int m_quirkBarkTopPadding = 65;

    /// <summary>
    /// Portrait outline colour while a controller has this button selected.
    /// </summary>
    [SerializeField]
    private Color m_selectedPortraitColor = Color.grey;

    // DataContxt things:
    private const string DATA_CONTEXT_ACTOR_PORTRAIT = "actor_sprite";
    /// <summary>
    /// Data context keys; the bark text key is rewritten on hover, on entering CHOOSE and on
    /// language fallback changes.
    /// </summary>
    private const string DATA_CONTEXT_ACTOR_HIGHLIGHT = "actor_highlight";
    private const string DATA_CONTEXT_ACTOR_NAME = "actor_name";
    private const string DATA_CONTEXT_BARK_TEXT = "bark_text";
    private const string DATA_CONTEXT_AFFINITY_GLOW = "affinity_glow";
    private const string DATA_CONTEXT_QUIRK_CHOICE = "quirk_choice";
    private const string DATA_CONTEXT_RELATIONSHIP_TINT = "relationship_tint";
    private const string DATA_CONTEXT_RELATIONSHIP_NAME = "relationship_name";

    /// <summary>
    /// Receives every sprite, string and colour shown on the button, keyed by the constants above
    /// and a few literal keys.
    /// </summary>
    [SerializeField]
    private DataContextBhv m_dataContext;

    /// <summary>
    /// Handed to QueryActorTransform listeners as this actor's position.
    /// </summary>
    [SerializeField]
    private Transform m_popTextPosition;

    [SerializeField]
    private GameObject m_PortraitOutline;
    /// <summary>
    /// Seconds OutlinePortrait keeps m_IsOutlining true, which holds IsPresenting true.
    /// </summary>
    [SerializeField]
    private float m_OutlineSelectionDuration;
    [SerializeField]
    private Image m_holdSelectFillImage;
    /// <summary>
    /// Carries a PlayableDirector that plays on CHOOSE, is jumped to its end on hover, and is
    /// hidden on selection.
    /// </summary>
    [SerializeField]
    private GameObject m_barkIndicator;
    [SerializeField]
    private CanvasGroup m_barkCanvasGroup;
    [SerializeField]
    private GameObject m_glowParticles;
    [SerializeField]
    private Image m_glowBg;
    [SerializeField]
    private Image m_heroPortrait;
    /// <summary>
    /// Its enabled flag and active state are two of the three conditions in Hoverable.
    /// </summary>
    [SerializeField]
    private UIHoverStateBhv m_uiHoverStateBhv;

    [SerializeField]
    private ActorStatusUiBhv m_statusBars;
    [SerializeField]
    private Outline m_barkOutline;

    [SerializeField]
    private CanvasGroup m_relationshipCanvasGroup;
    /// <summary>
    /// Relationship tint kept when the connection has no current relationship, only a leaning.
    /// </summary>
    [SerializeField]
    private Color m_relationshipNeutralTint;

    [SerializeField]
    private AffinityChangeUIBhv m_affinityChangeUI;

    /// <summary>
    /// Shown only when Init finds a QUIRK condition on the actor's story choice.
    /// </summary>
    [SerializeField]
    private GameObject m_quirkObjectContainer;

    [SerializeField]
    private VerticalLayoutGroup m_barkSizeLayoutGroup;

    /// <summary>
    /// Set to bold for CJK languages and normal otherwise, in Init and again on language fallback
    /// changes.
    /// </summary>
    [Header("Localziation Fixes")]
    [SerializeField]
    private TextMeshProUGUI m_relationshipText;

    private StoryType m_StoryType;
    /// <summary>
    /// Key into the actor library and to every actor-specific event filter below.
    /// </summary>
    private uint m_ActorGuid;

    /// <summary>
    /// Rebuilt on each CHOOSE state and broadcast on hover only when either list has entries.
    /// </summary>
    private List<StoryChoiceDefinition.StoryChoicePreview> m_PlayerStoryChoicePreviews = new List<StoryChoiceDefinition.StoryChoicePreview>();
    private List<StoryChoiceDefinition.StoryChoicePreview> m_EnemyStoryChoicePreviews = new List<StoryChoiceDefinition.StoryChoicePreview>();

    /// <summary>
    /// Set by OnSelect and cleared by OnDeselect and OnCancel; Interact input is ignored unless it
    /// is true.
    /// </summary>
    private bool m_ControllerSelected;
    private StoryScreenBhv m_parent;

    /// <summary>
    /// Stepped and written to the portrait each frame in Update.
    /// </summary>
    private LerpedValue<Color> m_heroPortraitColor;

    private LerpedValue<Color> m_heroGlowColor;

    private LerpedValue<float> m_relationshipAlpha;

    /// <summary>
    /// Seconds the current hold has lasted; reset to zero whenever the hold stops or the button is
    /// not hoverable.
    /// </summary>
    private float m_accHoldTime;
    private bool m_buttonHeld;
    private bool m_IsOutlining;
    /// <summary>
    /// Becomes true on selection and nothing here clears it; it keeps the fill full and blocks
    /// affinity outline effects.
    /// </summary>
    private bool m_Selected;

    /// <summary>
    /// A localization key, not display text; it is resolved again on every use so a language change
    /// picks up the new string.
    /// </summary>
    private string m_barkString;
    private Selectable m_selectable;
    private string m_quirkChoiceId;

    /// <summary>
    /// All lerps start at their resting values (white, clear, 0) so nothing fades until a Reset
    /// sets a new target.
    /// </summary>
    public void Awake()
    {
      m_heroPortraitColor = new LerpedValue<Color>(Color.white, Color.white, m_darkenTime);
      m_heroGlowColor = new LerpedValue<Color>(Color.clear, Color.clear, m_darkenTime);
      m_relationshipAlpha = new LerpedValue<float>(0, 0, m_darkenTime);
      m_selectable = GetComponent<Selectable>();
    }

    private void Update()
    {
      // Accumulation requires both a hold and Hoverable; losing either resets the timer on that
      // frame.
      if (IsButtonHeld && Hoverable)
      {
        m_accHoldTime += Time.deltaTime;

        if (m_accHoldTime >= m_holdToSelectTime)
        {
          // Handle_EventSelectStoryChoice disables the hover component, which turns Hoverable
          // false and stops the timer climbing again.
          OnChoiceSelected();
        }
      }
      else
      {
        if (m_accHoldTime > 0)
        {
          // Stops the hold sound for a hold that was cut short, such as when Hoverable turns false
          // while the button is still down.
          AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
        }

        m_accHoldTime = 0;
      }

      if (m_Selected)
      {
        // After selection the ring stays full even though m_accHoldTime has gone back to zero.
        m_holdSelectFillImage.fillAmount = 1.0f;
      }
      else
      {
        m_holdSelectFillImage.fillAmount = m_accHoldTime / m_holdToSelectTime;
      }

      // Each lerp is advanced before its value is read, so a Reset made this frame already shows.
      m_heroPortraitColor.Update(Time.deltaTime);
      m_heroPortrait.color = m_heroPortraitColor.GetValue();
      m_heroGlowColor.Update(Time.deltaTime);
      m_glowBg.color = m_heroGlowColor.GetValue();
      m_relationshipAlpha.Update(Time.deltaTime);
      m_relationshipCanvasGroup.alpha = m_relationshipAlpha.GetValue();
    }

    /// <summary>
    /// Completes a choice: hides the bark, marks the button selected, broadcasts the story type and
    /// actor guid, and clears the EventSystem selection so no controller focus stays on it.
    /// </summary>
    private void OnChoiceSelected()
    {
      // Guards calls made after the button stopped being hoverable.
      if (!Hoverable)
      {
        return;
      }

      m_barkCanvasGroup.alpha = 0.0f;
      m_Selected = true;

      EventSelectStoryChoice.Trigger(m_StoryType, m_ActorGuid);

      // Only HERO choices play the confirm sound.
      if (m_StoryType == StoryType.HERO)
      {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
      }

      EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Binds the button to one actor and must run before the button is used, since it sets
    /// m_parent, m_ActorGuid and the event subscriptions.
    /// </summary>
    public void Init(StoryScreenBhv parent, StoryType storyType, uint actorGuid)
    {
      if (Singleton<Localization>.Instance.GetLanguage().IsCJK)
      {
        m_relationshipText.fontStyle = FontStyles.Bold;
      }
      else
      {
        m_relationshipText.fontStyle = FontStyles.Normal;
      }

      // The hover object is deactivated here and stays inactive after the component is re-enabled
      // below, so Hoverable stays false until a CHOOSE state activates it.
      m_uiHoverStateBhv.enabled = false;
      m_uiHoverStateBhv.gameObject.SetActive(false);

      m_parent = parent;
      m_uiHoverStateBhv.enabled = true;

      m_StoryType = storyType;
      m_ActorGuid = actorGuid;

      var cachedActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
      var cachedActorDefinition = Singleton<ResourceDatabaseActors>.Instance.GetResource(cachedActorInstance.ActorDataId, true);

      m_statusBars.Init(cachedActorInstance);

      // The three sprites load asynchronously and each callback writes its data context key
      // whenever it completes; OnDestroy releases the same three references.
      StartCoroutine(AddressableUtils.SafeLoad(cachedActorDefinition.StoryPortraitSpriteReference, (success, result) => { m_dataContext.SetSpriteValue(StoryChoiceButtonBhv.DATA_CONTEXT_ACTOR_PORTRAIT, result); }));
      StartCoroutine(AddressableUtils.SafeLoad(cachedActorDefinition.StoryPortraitGlowSpriteReference, (success, result) => { m_dataContext.SetSpriteValue(StoryChoiceButtonBhv.DATA_CONTEXT_AFFINITY_GLOW, result); }));
      StartCoroutine(AddressableUtils.SafeLoad(cachedActorDefinition.StoryPortraitHighlightSpriteReference, (success, result) => { m_dataContext.SetSpriteValue(StoryChoiceButtonBhv.DATA_CONTEXT_ACTOR_HIGHLIGHT, result); }));
      m_dataContext.SetStringValue(DATA_CONTEXT_ACTOR_NAME, cachedActorInstance.ActorName);

      // figure out if we have a quirk to show
      m_quirkChoiceId = null;
      // The first QUIRK condition in AllConditions is taken, then AnyConditions is scanned too, so
      // a quirk found there replaces one from AllConditions.
      var storyChoiceDefinition = SingletonMonoBehaviour<StoryBhv>.Instance.GetStoryChoiceFromActorGuid(m_ActorGuid);

      if (storyChoiceDefinition != null)
      {
        foreach (var allCondition in storyChoiceDefinition.AllConditions)
        {
          if (allCondition.ConditionType == ConditionType.QUIRK)
          {
            m_quirkChoiceId = allCondition.ConditionString;
            break;
          }
        }

        foreach (var allCondition in storyChoiceDefinition.AnyConditions)
        {
          if (allCondition.ConditionType == ConditionType.QUIRK)
          {
            m_quirkChoiceId = allCondition.ConditionString;
            break;
          }
        }
      }

      // An empty condition string counts as no quirk.
      bool haveQuirk = !string.IsNullOrEmpty(m_quirkChoiceId);

      m_quirkObjectContainer.SetActive(haveQuirk);

      if (haveQuirk)
      {
        // The localized quirk name is stored here, and HandleEventLanguageFallbacksSet stores it
        // again when the language changes.
        m_dataContext.SetStringValue("quirk_name", Localization.Instance.GetString(m_quirkChoiceId));
        m_barkSizeLayoutGroup.padding.top = m_quirkBarkTopPadding;
      }
      else
      {
        m_barkSizeLayoutGroup.padding.top = m_barkTopPadding;
      }

      // The typewriter is initialised before any hover calls SetToStart or SetToEnd on it.
      GetComponentInChildren<TextTypewriterEffectBhv>().Init();
      AddEventListeners();
      // Passes this button to the affinity change UI; its IsPlaying flag feeds IsPresenting.
      m_affinityChangeUI.OnActorSet(this, true);
    }

    /// <summary>
    /// Listeners are removed first, before any early return, so no handler can fire on a destroyed
    /// button.
    /// </summary>
    public void OnDestroy()
    {
      RemoveEventListeners();

      // During teardown the singletons or actor data may already be gone; each guard returns
      // without releasing anything.
      if (!SingletonMonoBehaviour<Library<uint, ActorInstance>>.HasInstance() ||
          !SingletonMonoBehaviour<CampaignBhv>.HasInstance())
      {
        return;
      }

      var cachedActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);

      if (cachedActorInstance == null)
      {
        return;
      }

      var actorDB = Singleton<ResourceDatabaseActors>.Instance;

      if (actorDB == null)
      {
        return;
      }

      var cachedActorDefinition = actorDB.GetResource(cachedActorInstance.ActorDataId, true);

      if (cachedActorDefinition == null)
      {
        return;
      }

      // The object cast compares the reference directly and skips any overloaded equality
      // operator.
      if ((object)cachedActorDefinition.StoryPortraitSpriteReference != null)
      {
        AddressableUtils.SafeRelease(cachedActorDefinition.StoryPortraitSpriteReference);
      }

      if ((object)cachedActorDefinition.StoryPortraitGlowSpriteReference != null)
      {
        AddressableUtils.SafeRelease(cachedActorDefinition.StoryPortraitGlowSpriteReference);
      }

      if ((object)cachedActorDefinition.StoryPortraitHighlightSpriteReference != null)
      {
        AddressableUtils.SafeRelease(cachedActorDefinition.StoryPortraitHighlightSpriteReference);
      }
    }

    /// <summary>
    /// Ignored while not hoverable or while the game is paused with a time scale of 0.
    /// </summary>
    public void OnEnter()
    {
      if (!Hoverable || Time.timeScale == 0)
      {
        return;
      }

      // Jumps the indicator timeline to its end so its animation does not run during hover.
      PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_barkIndicator.GetComponent<PlayableDirector>());

      if (m_PlayerStoryChoicePreviews.Count > 0 || m_EnemyStoryChoicePreviews.Count > 0)
      {
        EventShowStoryChoicePreviewBar.Trigger(m_ActorGuid, m_PlayerStoryChoicePreviews, m_EnemyStoryChoicePreviews);
      }

      m_parent.OnButtonHover(this);

      // Re-resolves the bark key and restarts the typewriter so the bark types out again on each
      // hover.
      m_dataContext.SetStringValue(DATA_CONTEXT_BARK_TEXT, Localization.Instance.GetString(m_barkString));

      var typewriterEffect = GetComponentInChildren<TextTypewriterEffectBhv>();
      typewriterEffect.SetToStart();

      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StoryChoiceHover);
    }

    /// <summary>
    /// Not gated on Hoverable: it always ends the hold, shows the full bark and clears the preview
    /// bar with guid 0 and null lists.
    /// </summary>
    public void OnExit()
    {
      m_parent.OnButtonExit();
      IsButtonHeld = false;
      var typewriterEffect = GetComponentInChildren<TextTypewriterEffectBhv>();
      typewriterEffect.SetToEnd();
      EventShowStoryChoicePreviewBar.Trigger(0, null, null);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      // Only a left press starts a hold; right clicks go to OnPointerClick.
      if (eventData.button != PointerEventData.InputButton.Left ||
          !Hoverable)
      {
        return;
      }

      IsButtonHeld = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      // Any button release ends the hold, whichever button started it.
      IsButtonHeld = false;
    }

    /// <summary>
    /// Plays the affinity-change feedback: outline and particle colour, plus a gain or loss sound
    /// at this transform. The outline object is switched on but only m_IsOutlining is cleared after
    /// the wait.
    /// </summary>
    private IEnumerator OutlinePortrait(bool positiveChange)
    {
      m_IsOutlining = true;
      m_PortraitOutline.SetActive(true);

      var main = m_glowParticles.GetComponent<ParticleSystem>().main;

      if (positiveChange)
      {
        m_dataContext.SetColorValue("portrait_outline_colour", CommonUiBhv.Instance.PositiveColour);
        main.startColor = CommonUiBhv.Instance.PositiveColour;
      }
      else
      {
        m_dataContext.SetColorValue("portrait_outline_colour", CommonUiBhv.Instance.NegativeColour);
        main.startColor = CommonUiBhv.Instance.NegativeColour;
      }

      var evt = positiveChange ? AudioPathsBhv.DrivingAffinityGained : AudioPathsBhv.DrivingAffinityLost;
      SingletonMonoBehaviour<AudioMgr>.Instance.Play(evt, transform);

      yield return new WaitForSeconds(m_OutlineSelectionDuration);
      m_IsOutlining = false;
    }

    /// <summary>
    /// True while the outline timer or the affinity change UI is still playing.
    /// </summary>
    public bool IsPresenting()
    {
      return m_IsOutlining || m_affinityChangeUI.IsPlaying;
    }

    public void Darken()
    {
      // Each fade starts from the current lerped value, so retargeting mid-fade continues smoothly
      // with no jump.
      m_heroPortraitColor.Reset(m_heroPortraitColor.GetValue(), m_darkenColour, m_darkenTime);
    }

    public void Lighten()
    {
      m_heroPortraitColor.Reset(m_heroPortraitColor.GetValue(), Color.white, m_darkenTime);
    }

    /// <summary>
    /// Updates the glow to the given alignment type.
    /// Alignment types of disharmonious and harmonious get tinted red or green
    /// respectively
    /// </summary>
    public void ShowAlignment(StoryAlignmentType alignmentType)
    {
      // With m_heroGlowAlpha at 0.25, a harmonious choice fades the glow to the positive colour at
      // alpha 0.25; any type other than the two handled fades to clear.
      if (alignmentType == StoryAlignmentType.HARMONIOUS)
      {
        Color positiveCol = CommonUiBhv.Instance.PositiveColour;
        positiveCol.a = m_heroGlowAlpha;
        m_heroGlowColor.Reset(m_heroGlowColor.GetValue(), positiveCol, m_darkenTime);
      }
      else if (alignmentType == StoryAlignmentType.DISHARMONIOUS)
      {
        Color negativeCol = CommonUiBhv.Instance.NegativeColour;
        negativeCol.a = m_heroGlowAlpha;
        m_heroGlowColor.Reset(m_heroGlowColor.GetValue(), negativeCol, m_darkenTime);
      }
      else
      {
        m_heroGlowColor.Reset(m_heroGlowColor.GetValue(), Color.clear, m_darkenTime);
      }
    }

    /// <summary>
    /// Shows the relationship between this actor and friendlyGuid. With no connection nothing
    /// changes, so the panel keeps its current alpha.
    /// </summary>
    public void ShowRelationship(uint friendlyGuid, ResourceDatabaseAffinityRelationship affinityRelationshipResourceDb)
    {
      var connection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnection(m_ActorGuid, friendlyGuid);

      if (connection != null)
      {
        var affinityDefinition = connection.GetCurrentRelationship();
        var tint = m_relationshipNeutralTint;
        var positiveColour = CommonUiBhv.Instance.PositiveColour;
        var negativeColour = CommonUiBhv.Instance.NegativeColour;
        var leaning = connection.GetLeaning();

        // A current relationship sets both tint and name; with only a leaning level, the tint
        // stays neutral and the name key is built from the level id, and with neither the previous
        // name stays.
        if (affinityDefinition != null)
        {
          var affinityRelationship = affinityRelationshipResourceDb.GetResource(affinityDefinition.m_Id, true, true);
          tint = affinityRelationship.IsPositive ? positiveColour : negativeColour;
          m_dataContext.SetStringValue(DATA_CONTEXT_RELATIONSHIP_NAME, affinityRelationship.LocKey);
        }
        else
        {
          var leaningLevelDefinition = connection.GetAffinityLeaningLevel();

          if (leaningLevelDefinition != null)
          {
            m_dataContext.SetStringValue(DATA_CONTEXT_RELATIONSHIP_NAME, "affinity_leaning_level_" + leaningLevelDefinition.m_Id);
          }
        }

        m_dataContext.SetColorValue(DATA_CONTEXT_RELATIONSHIP_TINT, tint);

        // The panel fades in only when a connection exists; ClearRelationship fades it out.
        m_relationshipAlpha.Reset(m_relationshipAlpha.GetValue(), 1.0f, m_darkenTime);
      }
    }

    public void ClearRelationship()
    {
      m_relationshipAlpha.Reset(m_relationshipAlpha.GetValue(), 0.0f, m_darkenTime);
    }

    public void ClearAlignment()
    {
      m_heroGlowColor.Reset(m_heroGlowColor.GetValue(), Color.clear, m_darkenTime);
    }

    /// <summary>
    /// The bark outline and the data context outline colour are both set, so both show the same
    /// colour.
    /// </summary>
    public void SetNegativeOutline()
    {
      m_barkOutline.effectColor = CommonUiBhv.Instance.NegativeColour;
      m_dataContext.SetColorValue("outline_colour", CommonUiBhv.Instance.NegativeColour);
    }

    public void SetPositiveOutline()
    {
      m_barkOutline.effectColor = CommonUiBhv.Instance.PositiveColour;
      m_dataContext.SetColorValue("outline_colour", CommonUiBhv.Instance.PositiveColour);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // A right click opens the character sheet on the Skills tab; while it is open Hoverable is
      // false.
      if (eventData.button == PointerEventData.InputButton.Right)
      {
        SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowCharacterSheet(CharacterSheetUiBhv.Tab.Skills, m_ActorGuid, false);
      }
    }

    /// <summary>
    /// Each listener added here has a matching removal in RemoveEventListeners; the language and
    /// leaning handlers are registered with -1000 instead of 0.
    /// </summary>
    private void AddEventListeners()
    {
      EventManager.AddListener<EventStoryStateChanged>(HandleEventStoryStateChanged, false, 0);
      EventManager.AddListener<QueryActorTransform>(Handle_QueryActorTransform, false, 0);
      EventManager.AddListener<EventSelectStoryChoice>(Handle_EventSelectStoryChoice, false, 0);
      EventManager.AddListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed, false, 0);
      EventManager.AddListener<EventActorDeath>(Handle_EventActorDeath, false, 0);
      EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
      EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, 0);
      EventManager.AddListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange, false, -1000);

      InputSystemBhv.AddListener("Interact", HandleInputInteract);
    }

    private void RemoveEventListeners()
    {
      EventManager.RemoveListener<EventSelectStoryChoice>(Handle_EventSelectStoryChoice);
      EventManager.RemoveListener<EventStoryStateChanged>(HandleEventStoryStateChanged);
      EventManager.RemoveListener<QueryActorTransform>(Handle_QueryActorTransform);
      EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange);
      EventManager.RemoveListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed);
      EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
      EventManager.RemoveListener<EventActorDeath>(Handle_EventActorDeath);
      EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);

      InputSystemBhv.RemoveListener("Interact", HandleInputInteract);
    }

    /// <summary>
    /// Hides the whole button when its own actor dies.
    /// </summary>
    private void Handle_EventActorDeath(EventActorDeath obj)
    {
      if (obj.m_DyingActorGuid == m_ActorGuid)
      {
        gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Stored values are keys, so bark and quirk text are looked up again for the new language.
    /// </summary>
    private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
    {
      m_dataContext.SetStringValue(DATA_CONTEXT_BARK_TEXT, Localization.Instance.GetString(m_barkString));

      if (Singleton<Localization>.Instance.GetLanguage().IsCJK)
      {
        m_relationshipText.fontStyle = FontStyles.Bold;
      }
      else
      {
        m_relationshipText.fontStyle = FontStyles.Normal;
      }

      if (!string.IsNullOrEmpty(m_quirkChoiceId))
      {
        m_dataContext.SetStringValue("quirk_name", Localization.Instance.GetString(m_quirkChoiceId));
      }
    }

    private void Handle_EventActorStatsRefreshed(EventActorStatsRefreshed obj)
    {
      m_statusBars.UpdateValues(true);
    }

    /// <summary>
    /// Not filtered by guid: each subscribed button, chosen or not, stops hover and selection,
    /// hides its indicator and fades its portrait back to white.
    /// </summary>
    private void Handle_EventSelectStoryChoice(EventSelectStoryChoice obj)
    {
      m_uiHoverStateBhv.enabled = false;
      m_selectable.enabled = false;
      m_barkIndicator.SetActive(false);
      Lighten();
    }

    /// <summary>
    /// Only transitions into CHOOSE are handled. An actor with a pending choice becomes
    /// interactive; one without is made non-hoverable.
    /// </summary>
    private void HandleEventStoryStateChanged(EventStoryStateChanged storyStateChangedEvent)
    {
      if (storyStateChangedEvent
        .m_ToStoryState == StoryState.CHOOSE)
      {
        var storyChoice = SingletonMonoBehaviour<StoryBhv>.Instance.GetStoryChoiceFromActorGuid(m_ActorGuid);

        if (storyChoice != null)
        {
          var storyId = storyChoice.m_Id;

          m_PlayerStoryChoicePreviews.Clear();
          m_EnemyStoryChoicePreviews.Clear();

          //show preview related to the current pending story
          var playerPreviews = storyChoice.m_PlayerStoryChoicePreviewIds;

          // Values and show-number flags are parallel to the ids and may be shorter; missing
          // entries default to 0 and false. With three ids and two values, the third preview gets
          // value 0.
          for (var previewIndex = 0; previewIndex < playerPreviews.Count; ++previewIndex)
          {
            var previewId = playerPreviews[previewIndex];
            var value = 0;
            var showNumber = false;

            if (previewIndex < storyChoice.m_PlayerStoryChoicePreviewValues.Count)
            {
              value = storyChoice.m_PlayerStoryChoicePreviewValues[previewIndex];
            }

            if (previewIndex < storyChoice.m_PlayerStoryChoicePreviewShowNumbers.Count)
            {
              showNumber = storyChoice.m_PlayerStoryChoicePreviewShowNumbers[previewIndex];
            }

            var preview = new StoryChoiceDefinition.StoryChoicePreview(previewId, value, showNumber);
            m_PlayerStoryChoicePreviews.Add(preview);
          }

          var enemyPreviews = storyChoice.m_EnemyStoryChoicePreviewIds;

          for (var previewIndex = 0; previewIndex < enemyPreviews.Count; ++previewIndex)
          {
            var previewId = enemyPreviews[previewIndex];
            var value = 0;
            var showNumber = false;

            if (previewIndex < storyChoice.m_EnemyStoryChoicePreviewValues.Count)
            {
              value = storyChoice.m_EnemyStoryChoicePreviewValues[previewIndex];
            }

            if (previewIndex < storyChoice.m_EnemyStoryChoicePreviewShowNumbers.Count)
            {
              showNumber = storyChoice.m_EnemyStoryChoicePreviewShowNumbers[previewIndex];
            }

            var preview = new StoryChoiceDefinition.StoryChoicePreview(previewId, value, showNumber);
            m_EnemyStoryChoicePreviews.Add(preview);
          }

          var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
          // The bark key comes from a cascading lookup on the story id and the actor's data id.
          m_barkString = LocalizationCascadingLookup.GetLocKey("story_bark", storyId, actor.ActorDataId);
          m_dataContext.SetStringValue(DATA_CONTEXT_BARK_TEXT, Localization.Instance.GetString(m_barkString));

          // Activating the hover object here is what first makes Hoverable true after Init.
          m_barkIndicator.GetComponent<PlayableDirector>().Play();
          m_uiHoverStateBhv.gameObject.SetActive(true);
          m_uiHoverStateBhv.enabled = true;
          m_selectable.enabled = true;
        }
        else
        {
          m_selectable.enabled = false;
          m_uiHoverStateBhv.enabled = false;
          m_uiHoverStateBhv.gameObject.SetActive(false);
        }
      }
    }

    /// <summary>
    /// Answers only queries for this actor, giving the pop text transform and a UI result type.
    /// </summary>
    private void Handle_QueryActorTransform(QueryActorTransform query)
    {
      if (query.m_ActorGuid != m_ActorGuid)
      {
        return;
      }

      query.SetTransform(m_popTextPosition);

      query.SetResult(QueryActorTransform.ResultType.UI);
    }

    private void HandleEventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange obj)
    {
      // Each matching guid in the connection starts an outline, which is skipped once this button
      // is selected. A zero leaning change counts as negative.
      foreach (var guid in obj.m_Connection.ActorGuids)
      {
        if (!m_Selected && guid == m_ActorGuid)
        {
          bool positiveChange = obj.m_LeaningChange > 0;
          StartCoroutine(OutlinePortrait(positiveChange));
        }
      }
    }

    /// <summary>
    /// Switching to mouse and keyboard drops any controller selection and hover state this button
    /// holds.
    /// </summary>
    private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
    {
      if (obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD && m_ControllerSelected)
      {
        EventSystem.current.SetSelectedGameObject(null);

        if (Hoverable)
        {
          m_uiHoverStateBhv.IsHoveringOver = false;
        }
      }
    }

    /// <summary>
    /// Controller selection is accepted only while hoverable; it marks the button
    /// controller-selected and outlines the portrait.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
      if (Hoverable)
      {
        m_uiHoverStateBhv.OnSelect(eventData);
        m_ControllerSelected = true;

        m_PortraitOutline.SetActive(true);
        m_dataContext.SetColorValue("portrait_outline_colour", m_selectedPortraitColor);
      }
    }

    /// <summary>
    /// The outline is reset and hidden even when not hoverable, so a stale highlight never remains.
    /// </summary>
    public void OnDeselect(BaseEventData eventData)
    {
      if (Hoverable)
      {
        m_uiHoverStateBhv.OnDeselect(eventData);
      }

      m_dataContext.SetColorValue("portrait_outline_colour", Color.white);
      m_PortraitOutline.SetActive(false);
      m_ControllerSelected = false;
    }

    public void OnCancel(BaseEventData eventData)
    {
      if (Hoverable)
      {
        m_uiHoverStateBhv.OnCancel(eventData);
      }

      m_ControllerSelected = false;
    }

    public Selectable Selectable
    {
      get { return m_selectable; }
    }

    private bool IsButtonHeld
    {
      get { return m_buttonHeld; }
      // The setter starts or stops the hold sound on every assignment, even when the value does
      // not change.
      set
      {
        m_buttonHeld = value;

        if (value)
        {
          AudioParamUtils.StartClickToHoldAudio(HoldEventRef);
        }
        else
        {
          AudioParamUtils.StopClickToHoldAudio(HoldEventRef);
        }
      }
    }

    private EventReference HoldEventRef
    {
      get { return AudioPathsBhv.StoryChoiceHold; }
    }

    /// <summary>
    /// Controller hold: performed starts it and canceled ends it, only while this button has
    /// controller selection and is hoverable.
    /// </summary>
    private void HandleInputInteract(string actionName, InputActionDelegateValues values)
    {
      if (m_ControllerSelected && Hoverable)
      {
        if (values.m_performed)
        {
          IsButtonHeld = true;
        }
        else if (values.m_canceled)
        {
          IsButtonHeld = false;
        }
      }
    }

    /// <summary>
    /// Disabling the Selectable while the pointer is over the button keeps navigation selection
    /// from fighting mouse hover; exit restores it only if still hoverable.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
      m_selectable.enabled = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      m_selectable.enabled = Hoverable;
    }

    /// <summary>
    /// True only when the hover component is enabled, its object is active in the hierarchy and no
    /// character sheet is open.
    /// </summary>
    public bool Hoverable
    {
      get
      {
        return m_uiHoverStateBhv.enabled && m_uiHoverStateBhv.gameObject.activeInHierarchy && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen;
      }
    }

    public uint ActorGuid => m_ActorGuid;

    /// <summary>
    /// Empty body: calling it has no effect on this button.
    /// </summary>
    public void SetDOTPanelActive(bool active)
    {
    }
  }
}
