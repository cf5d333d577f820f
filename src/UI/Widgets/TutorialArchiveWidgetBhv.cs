/*
 * Builds and drives the tutorial archive screen. On open it lists finished tutorials sorted by
 * event id, adding each major tutorial followed by its minor types. It chains explicit up/down
 * navigation through the options and selects either the tutorial from the push params or the
 * button of the first sorted tutorial. Viewing a tutorial runs a coroutine that may create a
 * missing button, fills the localized title and description, and shows a matching video or a
 * loaded image. The coroutine then marks the tutorial viewed and saves. While open, the screen
 * pauses driving or combat and plays an audio snapshot.
 */
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Presentation;
using Assets.Code.Tutorial;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Assets.Code.UI.Widgets
{
	public class TutorialArchiveWidgetBhv : UiScreenWidgetBhv
	{
		[SerializeField]
		private UiScreenBhv m_screenBhv;
		[SerializeField]
		private GameObject m_baseTutorialOption;
		[SerializeField]
		private Transform m_tutorialOptionContainer;
		[SerializeField]
		private GameObject m_infoContainer;
		[SerializeField]
		private DataContextBhv m_dataContextBhv;
		[SerializeField]
		private ScrollRect m_tutorialOptionScroll;
		[SerializeField]
		private ScrollRect m_infoScroll;
		[SerializeField]
		private Image m_tutorialImage;
		[SerializeField]
		private LayoutElement m_scrollLayoutElement;
		/// <summary>
		/// Left padding applied to minor options so they sit indented under their major option.
		/// </summary>
		[SerializeField]
		private int m_minorCategoryLeftPadding = 25;
		/// <summary>
		/// Minimum height of the description scroll area when a tutorial image is shown.
		/// </summary>
		[SerializeField]
		private float m_imageScrollSize = 250f;
		/// <summary>
		/// Minimum height used when no image or video is shown; when a video plays, the height is
		/// left as it was.
		/// </summary>
		[SerializeField]
		private float m_imagelessScrollSize = 590f;
		/// <summary>
		/// Searched by event id; an assigned clip found here is used instead of the image database.
		/// </summary>
		[SerializeField]
		public List<TutorialVideoClipData> m_tutorialVideoClips = new List<TutorialVideoClipData>();
		[SerializeField]
		private ResourceDatabaseTutorialTypeImage m_tutorialImageDatabase;
		[SerializeField]
		private VideoPlayer m_videoPlayer;
		/// <summary>
		/// The option button currently viewed; null until a tutorial is viewed.
		/// </summary>
		private GameObject m_selectedTutorial;
		/// <summary>
		/// The image resource loaded now and its key are kept together, so both can be released
		/// before the next load or on destroy.
		/// </summary>
		private ResourceTutorialTypeImage m_ResourceTutorialImage;
		private string m_tutorialResourceKey;
		/// <summary>
		/// Maps each created option button to its tutorial; GetTutorialButton searches it linearly
		/// by value.
		/// </summary>
		private Dictionary<GameObject, TutorialType> m_typeDictionary = new Dictionary<GameObject, TutorialType>();

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();
			// The cast throws unless the screen was pushed with TutorialArchivePushParams.
			TutorialArchivePushParams tutorialArchivePushParams = (TutorialArchivePushParams)m_screenBhv.PushParams;
			TutorialSaveInstance tutorialSaveInstance = SingletonMonoBehaviour<TutorialMgr>.Instance.SaveInstance;
			IReadOnlyList<TutorialType> finishedTutorials = tutorialSaveInstance.FinishedTutorials;
			IReadOnlyList<TutorialType> viewedTutorials = tutorialSaveInstance.ViewedTutorials;
			List<TutorialType> sortedTutorials = ListUtils.Copy(finishedTutorials);
			// Example: finished event ids 12, 3 and 7 are listed as 3, 7, 12.
			sortedTutorials.Sort((TutorialType a, TutorialType b) => {
				return a.m_eventId.CompareTo(b.m_eventId);
			});
			Selectable selectable = null;
			foreach (TutorialType tutorial in sortedTutorials)
			{
				// Only major tutorials start a group; minor ones appear only through GetMinorTypes
				// under their major tutorial.
				if (tutorial.IsMajor)
				{
					GameObject option = Object.Instantiate(m_baseTutorialOption, m_tutorialOptionContainer);
					option.GetComponent<TutorialArchiveOptionBhv>().Init(tutorial, ListUtils.Contains(viewedTutorials, tutorial));
					m_typeDictionary.Add(option, tutorial);
					// Each option is linked to the one created before it, so up and down follow
					// creation order.
					selectable = SetupExplicitNavigation(option, selectable);
					IReadOnlyList<TutorialType> minorTypes = TutorialType.GetMinorTypes(tutorial.m_category);
					foreach (TutorialType minorType in minorTypes)
					{
						// A minor type is listed if it cannot be triggered at all, or if it has
						// itself been finished.
						if (!minorType.CanBeTriggered || sortedTutorials.Contains(minorType))
						{
							GameObject minorOption = Object.Instantiate(m_baseTutorialOption, m_tutorialOptionContainer);
							minorOption.transform.GetChild(2).localScale = new Vector3(0.75f, 0.75f, 0.75f);
							minorOption.GetComponent<HorizontalLayoutGroup>().padding.left = m_minorCategoryLeftPadding;
							minorOption.GetComponent<TutorialArchiveOptionBhv>().Init(minorType, ListUtils.Contains(viewedTutorials, minorType));
							m_typeDictionary.Add(minorOption, minorType);
							selectable = SetupExplicitNavigation(minorOption, selectable);
						}
					}
				}
			}
			// Scrolls to the top and rebuilds the layout at once, so positions are valid for the
			// selection and for ScrollToCeneter in OnScreenOpenCompleted.
			m_tutorialOptionScroll.verticalNormalizedPosition = 1f;
			m_tutorialOptionContainer.GetComponent<ContentSizeFitter>().SetLayoutVertical();
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_tutorialOptionContainer.GetComponent<RectTransform>());
			// Hides the template and the info panel until a tutorial is viewed.
			m_baseTutorialOption.SetActive(value: false);
			m_infoContainer.SetActive(value: false);
			// A requested tutorial is both viewed and selected. Otherwise only the selection moves
			// to the first sorted tutorial's button, and the info panel stays hidden.
			if (tutorialArchivePushParams.m_type != null)
			{
				GameObject tutorialButton = GetTutorialButton(tutorialArchivePushParams.m_type);
				StartCoroutine(ViewTutorialType(tutorialArchivePushParams.m_type, tutorialButton));
				EventSystem.current.SetSelectedGameObject(tutorialButton);
			}
			else if (sortedTutorials.Count > 0)
			{
				TutorialType firstTutorial = sortedTutorials[0];
				GameObject firstTutorialButton = GetTutorialButton(firstTutorial);
				EventSystem.current.SetSelectedGameObject(firstTutorialButton);
			}
			// Pauses only in driving or combat, and not when a pause or options menu is already
			// active; OnScreenCloseStart applies the same check before unpausing.
			if ((GameModeMgr.CurrentMode == GameModeType.DRIVING || GameModeMgr.CurrentMode == GameModeType.COMBAT) && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsPauseOrOptionsMenuActive())
			{
				SingletonMonoBehaviour<GameSpeedMgr>.Instance.SetPauseActive(active: true);
			}
			SetAudioSnapshotActive(active: true);
		}

		public override void OnScreenOpenCompleted()
		{
			base.OnScreenOpenCompleted();
			if (EventSystem.current.currentSelectedGameObject != null)
			{
				// Brings the selected option into view once opening has finished.
				m_tutorialOptionScroll.ScrollToCeneter(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>());
			}
		}

		/// <summary>
		/// Sets only up and down, leaving the other navigation fields as they were, and returns
		/// current so the caller can chain the next option onto it.
		/// </summary>
		private Selectable SetupExplicitNavigation(GameObject currentGameObject, Selectable previous)
		{
			Selectable current = currentGameObject.GetComponent<Selectable>();
			Navigation navigation = current.navigation;
			navigation.selectOnUp = previous;
			current.navigation = navigation;
			if (previous != null)
			{
				Navigation previousNavigation = previous.navigation;
				previousNavigation.selectOnDown = current;
				previous.navigation = previousNavigation;
			}
			return current;
		}
		private void SetExplicitNavigationFromOrderedActiveTutorials()
		{
			Selectable previous = null;
			// Starts at child index 1, so child 0 of the container is left out of the chain.
			for (int i = 1; i < m_tutorialOptionContainer.childCount; i++)
			{
				GameObject option = m_tutorialOptionContainer.GetChild(i).gameObject;
				SetupExplicitNavigation(option, previous);
				previous = option.GetComponent<Selectable>();
			}
		}

		public override void OnScreenCloseStart()
		{
			base.OnScreenCloseStart();
			if ((GameModeMgr.CurrentMode == GameModeType.DRIVING || GameModeMgr.CurrentMode == GameModeType.COMBAT) && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsPauseOrOptionsMenuActive())
			{
				SingletonMonoBehaviour<GameSpeedMgr>.Instance.SetPauseActive(active: false);
			}
		}

		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
			SetAudioSnapshotActive(active: false);
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			// The map manager or its vehicle control may be absent, and registration is then
			// skipped; RemoveListeners applies the same checks.
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
			{
				IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					vehicleControl.RegisterCanDriveDelegate(Delegate_CanDrive);
				}
			}
			EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
			{
				IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					vehicleControl.UnregisterCanDriveDelegate(Delegate_CanDrive);
				}
			}
			EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
		}

		/// <summary>
		/// Resolves the same title and description keys again for the viewed tutorial after an
		/// input device change.
		/// </summary>
		private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
		{
			if (m_selectedTutorial == null)
			{
				return;
			}
			TutorialType tutorialType = m_typeDictionary[m_selectedTutorial];
			string key = $"tutorial_t{tutorialType.m_eventId}_title";
			m_dataContextBhv.SetStringValue("tutorial_title", Singleton<Localization>.Instance.GetString(key));
			key = $"tutorial_t{tutorialType.m_eventId}_description";
			m_dataContextBhv.SetStringValue("tutorial_description", Singleton<Localization>.Instance.GetString(key));
		}

		/// <summary>
		/// Driving is allowed only while this widget's object is inactive.
		/// </summary>
		private bool Delegate_CanDrive()
		{
			return !base.gameObject.activeSelf;
		}

		/// <summary>
		/// Shifts the content so the selected option lines up 10 units below the viewport's top
		/// edge, keeping the current horizontal offset.
		/// </summary>
		public void ResetTutorialScroll()
		{
			if (m_selectedTutorial != null)
			{
				Vector2 contentPosition = m_tutorialOptionScroll.transform.InverseTransformPoint(m_tutorialOptionScroll.content.position) - m_tutorialOptionScroll.transform.InverseTransformPoint(m_selectedTutorial.transform.position);
				contentPosition.x = m_tutorialOptionScroll.content.anchoredPosition.x;
				m_tutorialOptionScroll.content.anchoredPosition = contentPosition;
				Vector2 anchoredPosition = m_tutorialOptionScroll.content.anchoredPosition;
				float topMargin = 10f;
				anchoredPosition.y += m_tutorialOptionScroll.viewport.rect.yMax - m_baseTutorialOption.GetComponent<RectTransform>().rect.yMax - topMargin;
				m_tutorialOptionScroll.content.anchoredPosition = anchoredPosition;
			}
		}

		/// <summary>
		/// Linear search that returns null when no option exists for the type, for example a
		/// tutorial that is not in the list.
		/// </summary>
		public GameObject GetTutorialButton(TutorialType type)
		{
			foreach (KeyValuePair<GameObject, TutorialType> entry in m_typeDictionary)
			{
				if (entry.Value == type)
				{
					return entry.Key;
				}
			}
			return null;
		}

		public void OnOptionClicked(GameObject obj)
		{
			TutorialType type = m_typeDictionary[obj];
			StartCoroutine(ViewTutorialType(type, obj));
		}

		public void ViewTutorialType(TutorialType type)
		{
			StartCoroutine(ViewTutorialType(type, GetTutorialButton(type)));
		}

		/// <summary>
		/// The only yield is the early exit, so the whole body runs within the StartCoroutine call.
		/// </summary>
		private System.Collections.IEnumerator ViewTutorialType(TutorialType tutorialType, GameObject tutorialButton)
		{
			if (tutorialType == null)
			{
				yield break;
			}
			// Deselects the previous option before switching.
			if (m_selectedTutorial != null)
			{
				m_selectedTutorial.GetComponent<HighlightableIconButtonBhv>().Deselect();
			}
			// With no button, the major option is created if it is absent, then the minor option
			// is created; new options are added at the end of the container.
			if (tutorialButton == null)
			{
				// A minor type maps to its m_parent.
				TutorialType majorType = (tutorialType.IsMajor ? tutorialType : tutorialType.m_parent);
				if (GetTutorialButton(majorType) == null)
				{
					GameObject majorOption = Object.Instantiate(m_baseTutorialOption, m_tutorialOptionContainer);
					majorOption.GetComponent<TutorialArchiveOptionBhv>().Init(majorType, viewed: true);
					majorOption.SetActive(value: true);
					m_typeDictionary.Add(majorOption, majorType);
					if (majorType == tutorialType)
					{
						tutorialButton = majorOption;
					}
				}
				if (tutorialButton == null)
				{
					IReadOnlyList<TutorialType> minorTypes = TutorialType.GetMinorTypes(majorType.m_category);
					foreach (TutorialType minorType in minorTypes)
					{
						if (minorType == tutorialType)
						{
							GameObject minorOption = Object.Instantiate(m_baseTutorialOption, m_tutorialOptionContainer);
							minorOption.SetActive(true);
							minorOption.transform.GetChild(2).localScale = new Vector3(0.75f, 0.75f, 0.75f);
							minorOption.GetComponent<HorizontalLayoutGroup>().padding.left = m_minorCategoryLeftPadding;
							minorOption.GetComponent<TutorialArchiveOptionBhv>().Init(minorType, viewed: false);
							m_typeDictionary.Add(minorOption, minorType);
							tutorialButton = minorOption;
						}
					}
				}
			}
			// Navigation is rebuilt from the container's child order, so it covers any options
			// just created.
			SetExplicitNavigationFromOrderedActiveTutorials();
			// Relies on tutorialButton having been found or created above.
			m_selectedTutorial = tutorialButton;
			m_selectedTutorial.GetComponent<HighlightableIconButtonBhv>().Select();
			m_infoContainer.SetActive(value: true);
			// Example: event id 5 reads the keys tutorial_t5_title and tutorial_t5_description.
			string key = $"tutorial_t{tutorialType.m_eventId}_title";
			m_dataContextBhv.SetStringValue("tutorial_title", Singleton<Localization>.Instance.GetString(key));
			key = $"tutorial_t{tutorialType.m_eventId}_description";
			m_dataContextBhv.SetStringValue("tutorial_description", Singleton<Localization>.Instance.GetString(key));
			bool isMediaShown = false;
			int useVideo = 1;
			int clipIndex = m_tutorialVideoClips.FindIndex((TutorialVideoClipData x) => x.m_EventID == tutorialType.m_eventId);
			// useVideo is fixed at 1, so this branch depends only on an assigned clip existing for
			// this event id.
			if ((useVideo != 0) && clipIndex >= 0 && m_tutorialVideoClips[clipIndex].m_VideoClip != null)
			{
				m_videoPlayer.gameObject.SetActive(value: true);
				m_videoPlayer.clip = m_tutorialVideoClips[clipIndex].m_VideoClip;
				m_videoPlayer.Play();
				isMediaShown = true;
			}
			else
			{
				// Releases the previously loaded image before loading another, so at most one is
				// held at a time.
				if(m_ResourceTutorialImage != null)
                {
					m_tutorialImageDatabase.CleanAssetReference(m_tutorialResourceKey);
					m_ResourceTutorialImage.ReleaseAssetReferences();
					m_ResourceTutorialImage = null;
					m_tutorialResourceKey = null;
				}
				string tutorialImageKey = ResourceDatabaseTutorialTypeImage.GetTutorialImageKey(tutorialType);
				ResourceTutorialTypeImage resource = m_tutorialImageDatabase.GetResource(tutorialImageKey, true, false);
				if (resource != null)
				{
					var loadOperation = resource.m_ImageRef.LoadAssetAsync();
					// WaitForCompletion blocks until the sprite loads; a failed load rethrows its
					// exception and ends the coroutine before any later step.
					Sprite sprite = loadOperation.WaitForCompletion();
					if (loadOperation.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Failed)
					{
						throw loadOperation.OperationException;
					}
					m_ResourceTutorialImage = resource;
					m_tutorialResourceKey = tutorialImageKey;
					m_tutorialImage.sprite = sprite;
					m_tutorialImage.SetAlpha(1f);
					m_tutorialImage.gameObject.SetActive(value: true);

					m_scrollLayoutElement.minHeight = m_imageScrollSize;
					isMediaShown = true;
				}
				// Stops a clip left playing by an earlier tutorial when this tutorial shows an
				// image or nothing.
				if(m_videoPlayer.isPlaying)
                {
					m_videoPlayer.Stop();
					m_videoPlayer.targetTexture.Release();
					m_videoPlayer.gameObject.SetActive(false);
				}
			}
			// When neither a video nor an image is shown, hides the image and expands the text
			// area.
			if (!isMediaShown)
			{
				m_tutorialImage.gameObject.SetActive(value: false);
				m_scrollLayoutElement.minHeight = m_imagelessScrollSize;
			}
			// Scrolls the info panel to the top and rebuilds its layout, so the new text sizes
			// apply immediately.
			m_infoScroll.verticalNormalizedPosition = 1f;
			foreach (ContentSizeFitter contentSizeFitter in m_infoScroll.GetComponentsInChildren<ContentSizeFitter>())
			{
				contentSizeFitter.SetLayoutVertical();
				contentSizeFitter.SetLayoutHorizontal();
			}
			LayoutRebuilder.ForceRebuildLayoutImmediate(m_infoContainer.GetComponent<RectTransform>());
			List<TutorialType> viewedTutorials = SingletonMonoBehaviour<TutorialMgr>.Instance.SaveInstance.ViewedTutorials;
			// Runs once per tutorial: clears the option's notification icon, refreshes the pause
			// menu notifications and saves. Later views skip all of this.
			if (!viewedTutorials.Contains(tutorialType))
			{
				viewedTutorials.Add(tutorialType);
				tutorialButton.GetComponent<DataContextBhv>().SetBoolValue("notification_icon", value: false);
				SingletonMonoBehaviour<CommonUiBhv>.Instance.RefreshPauseMenuNotificationsIfActive();
				SaveUtils.SaveTutorialManager();
			}
			// Closes any toast for this tutorial on every view, whether or not it had been viewed
			// before.
			SingletonMonoBehaviour<TutorialMgr>.Instance.CloseTutorialToast(tutorialType);
		}

		/// <summary>
		/// Releases any held image and stops a playing video when the widget is destroyed.
		/// </summary>
		protected void OnDestroy()
		{
			if(m_ResourceTutorialImage != null)
            {
				m_ResourceTutorialImage.ReleaseAssetReferences();
				m_ResourceTutorialImage = null;
				m_tutorialImageDatabase.CleanAssetReference(m_tutorialResourceKey);
				m_tutorialResourceKey = string.Empty;
			}

			if(m_videoPlayer.isPlaying)
            {
				m_videoPlayer.Stop();
				m_videoPlayer.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Plays the snapshot on open start and stops it on close completion. If the event
		/// reference cannot be made, it logs a warning and does nothing; a failed stop also logs a
		/// warning.
		/// </summary>
		private void SetAudioSnapshotActive(bool active)
		{
			string path = "snapshot:/tutorial_screen";
			EventReference eventReference = AudioEventUtils.MakeEventReference(path);
			if (eventReference.IsNull)
			{
				RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't make EventReference for tutorial archive snapshot \"" + path + "\".", base.gameObject);
				return;
			}
			if (active)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(eventReference);
			}
			else if (!SingletonMonoBehaviour<AudioMgr>.Instance.Stop(eventReference))
			{
				RedDebug.LogWarning(Utils.TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't stop tutorial menu snapshot \"{eventReference}\".", base.gameObject);
			}
		}
	}
}
