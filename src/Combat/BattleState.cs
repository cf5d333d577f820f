/*
 * Enumerates the battle's states as a custom enum, each carrying six fixed flags that other code
 * reads to decide what may happen in that state. The flags cover ending the battle, pausing,
 * processing stress and bark triggers, and processing queued next-state movement or add/remove
 * work.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Combat
{
	public class BattleState : CustomEnum<BattleState>
	{
		#region Instances

		/// <summary>
		/// BEFORE_TURN and AFTER_TURN allow everything, while INACTIVE, START_RETREAT and LOAD
		/// allow nothing.
		/// </summary>
		[StaticInitializer]
		public static readonly BattleState	INACTIVE				= new BattleState( "INACTIVE",				false,	false,	false,	false,	false,	false	);
		public static readonly BattleState	START					= new BattleState( "START",					false,	false,	false,	false,	true,	true	);
		public static readonly BattleState	BEFORE_TURN				= new BattleState( "BEFORE_TURN",			true,	true,	true,	true,	true,	true	);
		public static readonly BattleState	START_TURN				= new BattleState( "START_TURN",			false,	true,	true,	true,	true,	true	);
		/// <summary>
		/// The only in-turn state where the battle may end; barks process here, but stress triggers
		/// and both queue flags do not.
		/// </summary>
		public static readonly BattleState	IN_TURN_SELECT			= new BattleState( "IN_TURN_SELECT",		true,	true,	false,	true,	false,	false	);
		public static readonly BattleState	IN_TURN_CALCULATE		= new BattleState( "IN_TURN_CALCULATE",		false,	true,	false,	false,	false,	false	);
		public static readonly BattleState	IN_TURN_PERFORM			= new BattleState( "IN_TURN_PERFORM",		false,	true,	false,	false,	false,	false	);
		public static readonly BattleState	IN_TURN_APPLY			= new BattleState( "IN_TURN_APPLY",			false,	true,	false,	false,	true,	false	);
		/// <summary>
		/// Unlike the other in-turn states, neither pausing nor ending is allowed here, while both
		/// trigger flags and both queue flags are set.
		/// </summary>
		public static readonly BattleState	IN_TURN_AFTER_APPLY		= new BattleState( "IN_TURN_AFTER_APPLY",	false,	false,	true,	true,	true,	true	);
		public static readonly BattleState	END_TURN				= new BattleState( "END_TURN",				false,	true,	false,	false,	true,	false	);
		public static readonly BattleState	SKIP_TURN				= new BattleState( "SKIP_TURN",				false,	true,	false,	false,	false,	false	);
		public static readonly BattleState	DELAY_TURN				= new BattleState( "DELAY_TURN",			false,	true,	false,	false,	false,	false	);
		public static readonly BattleState	AFTER_TURN				= new BattleState( "AFTER_TURN",			true,	true,	true,	true,	true,	true	);
		public static readonly BattleState	START_RETREAT			= new BattleState( "START_RETREAT",			false,	false,	false,	false,	false,	false	);
		/// <summary>
		/// Allows ending and nothing else; with BEFORE_TURN, IN_TURN_SELECT and AFTER_TURN it is
		/// one of the four states valid for end.
		/// </summary>
		public static readonly BattleState	END_RETREAT				= new BattleState( "END_RETREAT",			true,	false,	false,	false,	false,	false	);
		public static readonly BattleState  LOAD					= new BattleState( "LOAD",					false,	false,	false,	false,	false,	false	);

        #endregion

        /// <summary>
        /// The flags follow the constructor's argument order and are readonly, so each state's
        /// behaviour is fixed once its instance is created.
        /// </summary>
        public readonly bool	m_IsValidForEnd;
		public readonly bool	m_IsValidForPause;
		public readonly bool	m_IsValidForStressTriggersProcess;
		public readonly bool	m_IsValidForBarkTriggersProcess;
		public readonly bool	m_IsProcessQueueNextStateMovement;
		public readonly bool	m_IsProcessQueueNextStateAddRemove;

		/// <summary>
		/// Delegates to the base custom enum's instance count; sixteen instances are declared here.
		/// </summary>
		public static int COUNT
		{
			get
			{
				return GetInstanceCount();
			}
		}

        /// <summary>
        /// Private, so this class exposes only the static instances above; each name is passed to
        /// the base.
        /// </summary>
        private BattleState( string name, bool isValidForEnd, bool isValidForPause, bool isValidForStressTriggersProcess, bool isValidForBarkTriggersProcess, bool isProcessQueueNextStateMovement, bool isProcessQueueNextStateAddRemove ) : base( name )
		{
			m_IsValidForEnd						= isValidForEnd;
			m_IsValidForPause					= isValidForPause;
			m_IsValidForStressTriggersProcess	= isValidForStressTriggersProcess;
			m_IsValidForBarkTriggersProcess		= isValidForBarkTriggersProcess;
			m_IsProcessQueueNextStateMovement	= isProcessQueueNextStateMovement;
			m_IsProcessQueueNextStateAddRemove	= isProcessQueueNextStateAddRemove;
		}
	}
}
