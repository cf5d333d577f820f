/*
 * Asset holding a battle modifier's presentation data: an FMOD event that replaces the battle
 * start stamp audio, and an icon sprite.
 */
using UnityEngine;

namespace Assets.Code.Combat.BattleModifier
{
	[CreateAssetMenu( fileName = "Battle Modifier", menuName = "Oakvale Games/Resources/Battle Modifiers" )]
	public class ResourceBattleModifier : ScriptableObject
	{
		[Header( "Audio" )]
		[SerializeField]
		[Tooltip( "Battle start stamp audio to play instead of the base one." )]
		private FMODUnity.EventReference m_battleStartStampAudioOverrideEventRef;

		[Header( "UI" )]
		public Sprite m_modifierIcon;

		public FMODUnity.EventReference BattleStartStampAudioOverride { get { return m_battleStartStampAudioOverrideEventRef; } }
	}
}
