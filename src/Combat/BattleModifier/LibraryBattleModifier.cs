/*
 * Builds every battle modifier definition when the library initializes. Each text resource's name
 * becomes the id and its data becomes the CSV text. The library also offers lookups into a
 * separate battle-modifier resource database.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Combat.BattleModifier
{
	public class LibraryBattleModifier : Library<string, BattleModifierDefinition>
	{
		[SerializeField]
		public ResourceDatabaseText m_ResourceDatabase;

		[SerializeField]
		protected ResourceDatabaseBattleModifier m_ResourceDatabaseBattleModifier;

		public static LibraryBattleModifier LibraryBattleModifierInstance
		{
			get
			{
				// Null when the shared instance is unset or is not of this library type.
				return s_instance as LibraryBattleModifier;
			}
		}

		protected override void InitInternal()
		{
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numberOfResources; i++)
			{
				ResourceText resourceAtIndex = m_ResourceDatabase.GetResourceAtIndex(i);
				BattleModifierDefinition battleModifierDefinition = new BattleModifierDefinition(resourceAtIndex.m_Name, resourceAtIndex.m_Data);
				// Init runs before the element is added, so every stored definition already has
				// its effects and buffs resolved.
				battleModifierDefinition.Init();
				AddLibraryElement(battleModifierDefinition);
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}

		public ResourceBattleModifier GetBattleModifierResource(string id)
		{
			return m_ResourceDatabaseBattleModifier.GetResource(id, true, true);
		}
	}
}
