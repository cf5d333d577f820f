/*
 * Shows a named party during hero select. Entering that mode subscribes to confirm-state events
 * and hides the text, and the subscription is removed once the mode exit completes. On a visible
 * event, every actor guid is turned into its actor's data id. Those ids form a localization key,
 * and the party name appears only if that key exists. Any invalid guid, missing actor or empty
 * data id ends the handler early.
 */
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;

namespace Assets.Code.UI
{
	public class PartyNameBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
	{
		private const string DATA_CONTEXT_KEY_PARTY_NAME = "party_name";

		[Tooltip("The gameobject to be enabled/disabled when the party name appears/disappears.")]
		[SerializeField]
		private GameObject m_textGO;

		[Tooltip("Data context of the party name text to display.")]
		[SerializeField]
		private DataContextBhv m_dataContext;

		/// <summary>
		/// Write-only; it routes the text into the data context under "party_name".
		/// </summary>
		private string PartyName { set { m_dataContext.SetStringValue(DATA_CONTEXT_KEY_PARTY_NAME, value); } }

		private void Awake()
		{
		}

		private void AddListeners()
		{
			EventManager.AddListener<EventHeroSelectConfirmStateChanged>(HandleEventHeroSelectConfirmStateChanged, false, -1000);
		}

		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventHeroSelectConfirmStateChanged>(HandleEventHeroSelectConfirmStateChanged);
		}

		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode == GameModeType.HERO_SELECT)
			{
				AddListeners();
				// Hidden on entry until a visible confirm event shows it.
				m_textGO.SetActive(false);
			}
		}

		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if (exitingGameMode == GameModeType.HERO_SELECT)
			{
				RemoveListeners();
			}
		}

		private void HandleEventHeroSelectConfirmStateChanged(EventHeroSelectConfirmStateChanged evt)
		{
			if (evt.m_visible)
			{
				foreach (var guid in evt.m_actorGuids)
				{
					// Returns without touching m_textGO, so whatever visibility was set earlier
					// stays in place.
					if (!guid.IsValid()) return;
				}

				// Holds one data id per guid, in the event's order.
				string[] ids = new string[evt.m_actorGuids.Count];
				for (int i = 0; i < evt.m_actorGuids.Count; i++)
				{
					uint instanceId = evt.m_actorGuids[i];
					var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(instanceId);
					if (actor == null)
                    {
						RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Couldn't get {nameof(ActorInstance)} for party name from actor guid {instanceId}.", gameObject);
						// A missing actor, or below an empty data id, logs a warning and returns,
						// again leaving the visibility as it was.
						return;
					}

					string dataId = actor.ActorDataId;
					if (string.IsNullOrEmpty(dataId))
                    {
						RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Couldn't get {nameof(actor.ActorDataId)} for party name from actor guid {instanceId}.", gameObject);
						return;
					}

					ids[i] = dataId;
				}

				string locKey = RosterPartyName.GetLocKey(ids);

				// Only party combinations whose key exists get a name; any other combination hides
				// the text.
				if (RosterPartyName.Exists(locKey))
				{
					m_textGO.SetActive(true);
					PartyName = Singleton<Localization>.Instance.GetString(locKey);
				}
				else
				{
					m_textGO.SetActive(false);
				}
			}
			else
			{
				m_textGO.SetActive(false);
			}
		}

		private void CheckAndUpdatePartyName()
		{
		}
	}
}
