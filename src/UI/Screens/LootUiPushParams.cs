/*
 * Carries the data a loot screen gets when it is pushed: why the loot happened and its id, the
 * items, the hero point, torch, armor and wheel gains, whether the hero died, any skills granted,
 * the combat source, a callback and a quest step id. Every field is readonly and set once by the
 * constructor.
 */
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Loot;
using Assets.Code.Run;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Assets.Code.Game;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Quest;
using Assets.Code.UI.Managers;
using TMPro;
using Assets.Code.Audio;
using Assets.Code.Combat;
using RedExternal;
using Assets.Code.Locale.Events;


namespace Assets.Code.UI.Screens
{
	public class LootUiPushParams : UiScreenPushParams
	{
		public readonly LootReason m_reason;
		public readonly string m_reasonId;
		/// <summary>
		/// The array and the skills list are stored as references, so later changes the caller
		/// makes to them show through these fields.
		/// </summary>
		public readonly IReadOnlyItemInstance[] m_items;
		public readonly int m_heroPoints;
		public readonly int m_torchGain;
		public readonly int m_armorGain;
		public readonly int m_wheelGain;
		public readonly bool m_heroDied;
		public readonly List<string> m_skillsGranted;
		public readonly CombatSource m_combatSource;

		public readonly UnityAction m_onFinished;
		
		public readonly string m_lootQuestStepId;
		
		public LootUiPushParams(LootReason reason, string reasonId, IReadOnlyItemInstance[] items, int heroPoints, int torchGain, int armorGain, int wheelGain, bool heroDied, List<string> skillsGranted, CombatSource combatSource, UnityAction onFinished, string lootQuestStepId)
		{
			m_reason = reason;
			m_reasonId = reasonId;
			m_items = items;
			m_heroPoints = heroPoints;
			m_torchGain = torchGain;
			m_armorGain = armorGain;
			m_wheelGain = wheelGain;
			m_heroDied = heroDied;
			m_skillsGranted = skillsGranted;
			m_combatSource = combatSource;
			m_onFinished = onFinished;
			m_lootQuestStepId = lootQuestStepId;
		}
	}
}
