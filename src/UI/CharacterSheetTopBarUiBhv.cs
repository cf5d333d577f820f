/*
 * Runs a character sheet's top bar, which holds the actor title, the tab container and three
 * notification icons. Populate stores the actor, hands the filling of the title to the title
 * element's post-start callback, and sets each icon from the actor's viewed and new-condition
 * flags.
 */
using Assets.Code.Actor;
using Assets.Code.UI.Elements;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class CharacterSheetTopBarUiBhv : UiBaseBhv
	{
		[Header("Character Sheet Top Bar")]
		[SerializeField]
		private CharacterSheetActorTitleUiBhv m_characterSheetActorTitleBhv = null;
		[SerializeField, Tooltip("The container for all sheet tabs (stats, relationships, etc.).")]
		private GameObject m_tabsGO = null;
		[SerializeField]
		private GameObject m_combatSkillNotification = null;
		[SerializeField]
		private GameObject m_relationshipNotification = null;
		[SerializeField]
		private GameObject m_conditionsNotification = null;

		private ActorInstance m_actor = null;
		/// <summary>
		/// Counts every child of the tab container, and GetTab expects each child to carry a
		/// CharacterSheetTabBhv.
		/// </summary>
		public int TabCount => m_tabsGO.transform.childCount;
		public CharacterSheetTabBhv GetTab(int index) => m_tabsGO.transform.GetChild(index).GetComponent<CharacterSheetTabBhv>();
		public bool IsInputtingText => m_characterSheetActorTitleBhv.IsInputtingText;
		protected override void Awake()
		{
			base.Awake();
		}

		public void Populate(ActorInstance actor)
		{
			m_actor = actor;
			m_characterSheetActorTitleBhv.AddPostStartCallback(() =>
			{
				m_characterSheetActorTitleBhv.Populate(actor);
			});
			CheckForNotificationIcons();
		}

		public void CheckForNotificationIcons()
		{
			// Only the combat skill icon is null-checked, so the other two icons are assumed to be
			// assigned whenever it is.
			if (m_actor != null && m_combatSkillNotification != null)
			{
				m_combatSkillNotification.SetActive(!m_actor.ViewedCharacterSheetSkillsTab);
				m_relationshipNotification.SetActive(!m_actor.GetHasViewedNewRelationships());
				m_conditionsNotification.SetActive(m_actor.GetHasNewConditions());
			}
		}

		public void OnRelationshipNotificationHover()
		{
			m_relationshipNotification.SetActive(false);
			// Needs Populate to have run first, since m_actor is used here without a null check.
			m_actor.SetCharacterSheetRelationshipViewed();
		}
	}
}
