/*
 * On Start this subscribes to editor actor context menu events and battle state change events, and
 * unsubscribes from both on destroy. It also registers a callback that reads the campaign editor
 * pref once the main installer has run.
 */
using Assets.Code.Events;
using Assets.Code.UI.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Utils;

using UnityEngine;

namespace Assets.Code.UI
{
	public class DebugEditorBhv : MonoBehaviour 
	{
		//Event Registration
		void Start()
		{
			// OnCampaignInitialized runs only after the main installer has completed.
			Globals.RegisterPostInstallerCallback<IMainInstaller>(OnCampaignInitialized);
			AddEventListeners();
		}

		private void OnDestroy()
		{
			RemoveEventListeners();
		}

		private void AddEventListeners()
		{
			// Both listeners are added with priority -100. RemoveEventListeners must remove the
			// same two so that no handler stays registered after the object is destroyed.
			EventManager.AddListener<EventEditorActorContextMenu>(HandleEventEditorActorContextMenu, false, -100);
			EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged, false, -100);
		}

		private void RemoveEventListeners()
		{
			EventManager.RemoveListener<EventEditorActorContextMenu>(HandleEventEditorActorContextMenu);
			EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
		}

		private void HandleEventEditorActorContextMenu(EventEditorActorContextMenu editorActorContextMenu)
		{
		}

		private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChanged)
		{
		}

		public void OnCampaignInitialized()
		{
			bool campaignEditor = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.CAMPAIGN_EDITOR);
		}
	}
}
