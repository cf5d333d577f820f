/*
 * Asset holding an ordered list of combat beats, the presentation state they run in (start of turn
 * by default) and a base priority from which each beat's priority follows from its list position.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Management;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat.Presentation.ScriptableObjects
{
	[CreateAssetMenu(fileName = "CombatBeatGroup", menuName = "TalbeVik/Combat/Combat Beat Group", order = 20)]
	public class CombatBeatGroup : ScriptableObject
	{
		[SerializeField]
		private int m_BasePriority = 50;

		[SerializeField, HideInInspector]
		private List<CombatBeat> m_Beats = new List<CombatBeat>();

		[SerializeField]
		[Tooltip("Which presentation state should this beat be run in?")]
		private SelectionCombatPresentationState m_CombatPresentationState =
			new SelectionCombatPresentationState(CombatPresentationState.START_TURN);
		public IReadOnlyList<CombatBeat> beats => m_Beats;
		public CombatPresentationState combatPresentationState => m_CombatPresentationState.GetValue();

		public int GetBeatPriority(CombatBeat combatBeat)
		{
			int index = m_Beats.IndexOf(combatBeat);
			// Earlier beats rank higher. With base 50 and 3 beats, the beats get 53, 52 and 51. A
			// beat not in the list gets IndexOf -1, so it gets 54.
			return m_BasePriority + (m_Beats.Count - index);
		}
	}
}
