/*
 * One selectable card on the inn's replacement screen, showing either a reserve hero or, for guid
 * 0, a random replacement. Init fills the card's data context with name, portrait, class name and
 * whether the hero has survived a run. Pointer and navigation events drive its highlight, open the
 * character sheet on non-left clicks and recruit the hero on left click or submit. Recruiting adds
 * the hero to the party, rebuilds the inn party, closes the screen and waits for the new actor to
 * spawn before playing its hire animation and timeline.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inn.Presentation;
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{
	public class InnReplacementActorBhv : Assets.Code.UI.Elements.UiBaseBhv,
	IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, ISelectHandler, IDeselectHandler
	{

		[SerializeField]
		private Color m_glowColor = Color.grey;
		[SerializeField]
		private Color m_neutralColor = Color.grey;
		
		[SerializeField]
		private InnReplacementScreenWidgetBhv m_parentBhv = null;
		[SerializeField]
		private DataContextBhv m_dataContextBhv = null;
		[SerializeField]
		private GameObject m_memoryObject = null;
		[SerializeField]
		private GameObject m_randomObj = null;
		[SerializeField]
		private GameObject m_buttonPromptObj = null;

		/// <summary>
		/// 0 marks the random replacement card; Init, OnPointerClick and RefreshText branch on it.
		/// </summary>
		private uint m_actorGuid;

		public void Init(uint actorGuid)
		{
			m_actorGuid = actorGuid;
			
			// Guid 0 shows no name or portrait, a localized random label, and hides the button
			// prompt.
			if (actorGuid != 0)
			{
				var actorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
				var actorResourceData = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInstance.ActorDataId, true, null);
				
				m_dataContextBhv.SetStringValue("actor_name", actorInstance.ActorName);
				m_dataContextBhv.SetSpriteValue("actor_sprite", actorResourceData.m_ClassAltarPortrait);
				m_dataContextBhv.SetStringValue("actor_class_name", Singleton<Localization>.Instance.GetString(actorInstance.ActorDataId ?? "", true));
				
				// The memory marker shows only when the actor's RUN_SURVIVE count is above 0.
				m_memoryObject.SetActive(actorInstance.GetActorCount(ActorCountType.RUN_SURVIVE, null) > 0);
				m_randomObj.SetActive(false);
				m_buttonPromptObj.SetActive(true);
			}
			else
			{
				m_dataContextBhv.SetStringValue("actor_name", "");
				m_dataContextBhv.SetSpriteValue("actor_sprite", null);
				m_dataContextBhv.SetStringValue("actor_class_name", Singleton<Localization>.Instance.GetString("random_replacement_hero", true));
				
				m_memoryObject.SetActive(false);
				m_randomObj.SetActive(true);
				m_buttonPromptObj.SetActive(false);
				return;
			}
		}
		#region [INTERFACE FUNCTIONS]

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				AddHeroToParty();
			}
			else if (m_actorGuid != 0)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleCharacterSheet(CharacterSheetUiBhv.Tab.Skills, m_actorGuid, false, false, false);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			m_dataContextBhv.SetColorValue("glow_colour", m_glowColor);
			m_dataContextBhv.SetColorValue("frame_colour", SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour);
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			m_dataContextBhv.SetColorValue("glow_colour", m_neutralColor);
			m_dataContextBhv.SetColorValue("frame_colour", m_neutralColor);
		}

		public void OnSelect(BaseEventData eventData)
		{
			// Keyboard or pad selection reuses the hover highlight; OnPointerEnter does not read
			// its event data, so null is passed.
			OnPointerEnter(null);
			// Tells the parent which card was selected last.
			m_parentBhv.SetLastSelectedActor(m_actorGuid);
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.Mouseover);
		}

		public void OnDeselect(BaseEventData eventData)
		{
			OnPointerExit(null);
		}

		public void OnSubmit(BaseEventData eventData)
		{
			AddHeroToParty();
		}
		#endregion
		
		private void AddHeroToParty()
		{
			// The roster returns the guid of the hero it added, and everything below uses that
			// guid rather than m_actorGuid.
			uint addedActorGuid = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.AddReserveHeroToParty(m_actorGuid);
			SingletonMonoBehaviour<InnPresentationBhv>.Instance.RebuildParty(string.Empty);

			// Declared null first so the lambda can refer to itself and unregister once it has
			// handled the added actor; spawns of other actors are ignored.
			LightweightListener<ActorBhv> spawnActorListener = null;
			spawnActorListener = actorBhv =>
				{
					if (actorBhv.GetActorGuid() == addedActorGuid)
					{
						// Play the unhide animation.
						if (!actorBhv.SetAnimatorState("inn_hire", 0f))
						{
							// Falls back to the idle state when the hire state cannot be set.
							actorBhv.SetAnimatorState("inn_idle", 0f);
						}
						actorBhv.Show();
						
						SingletonMonoBehaviour<InnPresentationBhv>.Instance.PlayReplacementTimeline(actorBhv);
						
						SingletonMonoBehaviour<InnPresentationBhv>.Instance.UnregisterSpawnActorListener(spawnActorListener);
					}
				};
			SingletonMonoBehaviour<InnPresentationBhv>.Instance.RegisterSpawnActorListener(spawnActorListener);
			// Closing the screen and hiding the sheet happen right after registering, without
			// waiting for the spawn.
			m_parentBhv.GetComponent<UiScreenBhv>().TryCloseScreen();
			SingletonMonoBehaviour<CommonUiBhv>.Instance.HideCharacterSheet();

			ActorInstance actorInstance = Utils.SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(addedActorGuid);
			// A missing instance only skips the recruit sound; the hero is already added and the
			// screen closed.
			if (actorInstance == null)
			{
				Debug.LogError("InnReplacementActorBhv missing added actor instance for recruit SFX.", gameObject);
				return;
			}
			
			// The sound event is chosen per hero from its ActorDataId.
			FMODUnity.EventReference eventRef = AudioPathUtils.MakeHeroPartyAddEventRef(actorInstance.ActorDataId);
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventRef);
		}
		
		public void RefreshText()
		{
			// Refreshes only the class name line, with the same keys Init uses.
			if (m_actorGuid != 0)
			{
				ActorInstance fallbackActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid);
				m_dataContextBhv.SetStringValue("actor_class_name", Singleton<Localization>.Instance.GetString(fallbackActorInstance.ActorDataId ?? "", true));
			}
			else
			{
				m_dataContextBhv.SetStringValue("actor_class_name", Singleton<Localization>.Instance.GetString("random_replacement_hero", true));
			}
		}
	}
}
