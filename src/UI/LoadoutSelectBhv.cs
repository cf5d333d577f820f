/*
 * Runs one row in a loadout list, bound either to an actor's skill loadout through
 * InitActorLoadout or to a party loadout through InitPartyLoadout. Renaming starts at
 * OnEditNameButtonPressed, which remembers the current name and clears the field. On a controller
 * it also opens the platform virtual keyboard, and a coroutine waits for that keyboard to close.
 * OnEditNameComplete then validates the text, restores the remembered name if the entry is blank
 * and stores the result on whichever loadout is bound. Selection and pointer hover share one
 * highlight, and OnClickSubmit plays the timeline and applies the loadout.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

using Assets.Code.UI.Elements;
using Assets.Code.Utils;
using Assets.Code.Data;
using Assets.Code.Loadout;
using Assets.Code.Actor;
using Assets.Code.Locale;
using Assets.Code.Inputs;
using Assets.Code.Platform;
using Assets.Code.Game;
using Assets.Code.Campaign;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Audio;

namespace Assets.Code.UI
{
	public class LoadoutSelectBhv : UiBaseBhv, ISubmitHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[Header("UI")]
		[SerializeField]
		private TMP_InputField m_nameInputLabel;

		[SerializeField]
		private DataContextBhv m_dataContextBhv;

		[SerializeField]
		private Color m_defaultColor;

		[SerializeField]
		private List<GameObject> m_highlightObjects;

		[SerializeField]
		private PlayableDirector m_director;

		[Header("Party Loadout")]
		[SerializeField]
		private HeroSelectBhv m_heroSelectParent;

		/// <summary>
		/// The name to restore when an edit ends blank. CheckValidity replaces it whenever the
		/// field holds visible text, and OnEditNameComplete stores it on the loadout.
		/// </summary>
		private string m_lastValidName;
		/// <summary>
		/// Set only by InitActorLoadout. Its null check is how OnEditNameComplete and OnClickSubmit
		/// choose between the skill loadout and the party loadout.
		/// </summary>
		private ActorInstance m_actorInstance;
		private ActorLoadout m_skillLoadout;
		private PartyLoadout m_partyLoadout;

		private bool m_isInputting;
		public bool IsInputtingText { get { return m_isInputting; } }

		public ActorLoadout SkillLoadout { get { return m_skillLoadout; } }
		public PartyLoadout PartyLoadout { get { return m_partyLoadout; } }

		protected override void Update()
		{
			// A negative CancelAxis closes the field while typing, but not while the virtual
			// keyboard is shown; SetInputFieldOnVirtualKeyboard waits for that keyboard to close
			// instead.
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("CancelAxis") < 0.0f
				&& !PlatformMgr.Instance.VirtualKeyboardActive
				&& IsInputtingText)
			{
				m_nameInputLabel.DeactivateInputField();
			}
		}

		public void InitActorLoadout(ActorInstance actor, ActorLoadout loadout, int index)
		{
			m_actorInstance = actor;
			m_skillLoadout = loadout;

			string loadoutName = loadout.Name;
			// The shown number is one-based: index 0 becomes "1", and an unnamed loadout is
			// labelled with the localized "loadout_label" string followed by that number.
			string indexText = (index + 1).ToString();

			if (string.IsNullOrEmpty(loadoutName))
			{
				loadoutName = Singleton<Localization>.Instance.GetString("loadout_label") + indexText;
			}
			m_nameInputLabel.text = loadoutName;
			m_dataContextBhv.SetStringValue("loadout_number", indexText);
		}

		public void InitPartyLoadout(PartyLoadout loadout, int index)
		{
			m_partyLoadout = loadout;

			string loadoutName = loadout.Name;
			string indexText = (index + 1).ToString();

			if (string.IsNullOrEmpty(loadoutName))
			{
				loadoutName = Singleton<Localization>.Instance.GetString("loadout_label") + indexText;
			}
			m_nameInputLabel.text = loadoutName;
			m_dataContextBhv.SetStringValue("loadout_number", indexText);
		}

		public void OnEditNameButtonPressed()
		{
			m_nameInputLabel.ActivateInputField();
			// The name is captured before the field is cleared. This lets CheckValidity restore it
			// if nothing is typed, and the virtual keyboard receives it as its starting text.
			m_lastValidName = m_nameInputLabel.text;
			m_nameInputLabel.text = "";
			m_nameInputLabel.caretPosition = 0;
			OnEdittingName();
		}

		public void OnEdittingName()
		{
			m_isInputting = true;

			// The shared text-input flag in CommonUiBhv is toggled only when a hero select parent
			// is assigned; the same holds in both exit paths below.
			if (m_heroSelectParent != null)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.SetIsInputtingText(true);
			}

			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				// The keyboard's length limit comes from a localized string parsed as an unsigned
				// integer. The wait coroutine starts only if the platform reports that the
				// keyboard actually opened.
				ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("profile_name_limit"), out uint profileNameLimit);
				bool virtualKeyboardShown = PlatformMgr.Instance.ShowVirtualKeyboard(profileNameLimit, m_lastValidName);
				if (virtualKeyboardShown)
				{
					StartCoroutine(SetInputFieldOnVirtualKeyboard());
				}
			}
		}

		private IEnumerator SetInputFieldOnVirtualKeyboard()
		{
			// Polls once per frame until the platform keyboard closes.
			while (PlatformMgr.Instance.VirtualKeyboardActive)
			{
				yield return null;
			}

			// With no keyboard input the field keeps its current text, which is empty after
			// OnEditNameButtonPressed, so CheckValidity restores the last valid name. Otherwise
			// the typed text is copied into the field first. Both branches end the edit the same
			// way.
			if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
			{
				OnEditNameComplete();
			}
			else
			{
				m_nameInputLabel.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
				OnEditNameComplete();
			}
		}

		public void OnNameDeselect()
		{
			m_isInputting = false;

			if (m_heroSelectParent != null)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.SetIsInputtingText(false);
			}

			// This only fixes up the field and m_lastValidName; the loadout itself is renamed in
			// OnEditNameComplete.
			CheckValidity(true);
		}

		public void OnEditNameComplete()
		{
			m_isInputting = false;

			if (m_heroSelectParent != null)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.SetIsInputtingText(false);
			}

			// Validation runs before the write, so a blank entry is swapped for the previous name
			// before it reaches the loadout.
			CheckValidity(true);
			if (m_actorInstance != null)
			{
				m_skillLoadout.SetName(m_lastValidName);
			}
			else
			{
				m_partyLoadout.SetName(m_lastValidName);
			}
		}

		private void CheckValidity(bool resetToLastValid)
		{
			// Whitespace-only text counts as empty, so "   " is also replaced by the last valid
			// name.
			if (string.IsNullOrWhiteSpace(m_nameInputLabel.text))
			{
				// Empty string is invalid -> reset loadout name
				if (resetToLastValid)
				{
					m_nameInputLabel.text = m_lastValidName;
				}
			}
			else
			{
				m_lastValidName = m_nameInputLabel.text;
			}
		}

		public void OnSelect(BaseEventData eventData)
		{
			HoverEnter();
		}

		public void OnDeselect(BaseEventData eventData)
		{
			HoverExit();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			HoverEnter();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			HoverExit();
		}

		private void HoverEnter()
		{
			// Controller selection and mouse hover share the same highlight: the positive colour
			// from CommonUiBhv plus every highlight object switched on.
			m_dataContextBhv.SetColorValue("selected_color", SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour);
			foreach (GameObject highlightObject in m_highlightObjects)
			{
				highlightObject.SetActive(true);
			}
		}

		private void HoverExit()
		{
			m_dataContextBhv.SetColorValue("selected_color", m_defaultColor);
			foreach (GameObject highlightObject in m_highlightObjects)
			{
				highlightObject.SetActive(false);
			}
			// Leaving also resets the name text colour, which OnClickSubmit turns positive for
			// actor loadouts.
			m_nameInputLabel.textComponent.color = m_defaultColor;
		}

		public void OnSubmit(BaseEventData eventData)
		{
		}

		public void OnClickSubmit()
		{
			// The timeline plays for both kinds of loadout. An actor loadout is then applied to
			// the stored actor, with a flag for hero select mode, and in that mode the actor's
			// data path id is announced.
			m_director.Play();
			if (m_actorInstance != null)
			{
				bool isHeroSelect = (GameModeMgr.CurrentMode == GameModeType.HERO_SELECT);
				m_skillLoadout.SetActorFromLoadout(m_actorInstance, isHeroSelect);

				if (isHeroSelect)
				{
					EventHeroSelectPathChange.Trigger(m_actorInstance.ActorDataPath.Id);
				}

				m_nameInputLabel.textComponent.color = SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour;
			}
			else
			{
				List<uint> partyActors = m_partyLoadout.GetPartyActorGuidsFromLoadout();
				// An empty guid list leaves the current party selection untouched.
				if (partyActors.Count > 0)
				{
					m_heroSelectParent.SetPartyLoadout(partyActors);
				}
			}

			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
		}

		public void OnRecycle()
		{
			// Resets the same visuals as HoverExit, so a reused row starts with no highlight.
			m_dataContextBhv.SetColorValue("selected_color", m_defaultColor);
			foreach (GameObject highlightObject in m_highlightObjects)
			{
				highlightObject.SetActive(false);
			}
			m_nameInputLabel.textComponent.color = m_defaultColor;
		}
	}
}
