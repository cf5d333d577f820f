/*
 * An inventory of memory-type items for one actor. Its slot count and slot unlocks are read from
 * the hero rules when it is built, and its source type is MEMORY.
 */
using Assets.Code.Actor;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Memory
{
	public class MemoryItemInventory : DataItemInventory
	{
		private ActorInstance m_Actor;

		public MemoryItemInventory(ActorInstance actor) : base(
			ItemType.MEMORY, 
			null,
			RulesManager.GetRules<HeroRules>().m_MemoryNumberOfSlots, 
			null, 
			RulesManager.GetRules<HeroRules>().MemorySlotUnlocks, 
			false, 
			false, 
			true, 
			SourceType.MEMORY)
		{
			m_Actor = actor;
		}
	}
}
