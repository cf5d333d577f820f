/*
 * Fixes the closed set of ways a run can start as a CustomEnum, each carrying a LoadType plus
 * game-over and reset-map flags; the private constructor keeps other code from adding instances.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Run
{
	public class RunStartType : CustomEnum<RunStartType>
	{
		/// <summary>
		/// Of the instances below, only MAIN_MENU_NEW_RUN uses CAMPAIGN_ONLY, while continue,
		/// abandon and cash-out use CAMPAIGN_AND_RUN.
		/// </summary>
		public enum LoadType
		{
			NONE,
			CAMPAIGN_ONLY,
			CAMPAIGN_AND_RUN
		}
		
		/// <summary>
		/// Abandon and cash-out match continue except that m_IsGameOver is true, and
		/// IN_CAMPAIGN_GAME_OVER is the only start with both flags set.
		/// </summary>
		[StaticInitializer]
		public static readonly RunStartType MAIN_MENU_NEW = new RunStartType("main_menu_new", LoadType.NONE, false, false);

		public static readonly RunStartType MAIN_MENU_NEW_RUN = new RunStartType(
			"main_menu_new_run",
			LoadType.CAMPAIGN_ONLY,
			false,
			false
		);

		public static readonly RunStartType MAIN_MENU_CONTINUE = new RunStartType(
			"main_menu_continue",
			LoadType.CAMPAIGN_AND_RUN,
			false,
			false
		);

		public static readonly RunStartType MAIN_MENU_ABANDON = new RunStartType(
			"main_menu_abandon",
			LoadType.CAMPAIGN_AND_RUN,
			true,
			false
		);

		public static readonly RunStartType MAIN_MENU_CASH_OUT = new RunStartType(
			"main_menu_cash_out",
			LoadType.CAMPAIGN_AND_RUN,
			true,
			false
		);
		
		public static readonly RunStartType IN_CAMPAIGN_GAME_OVER = new RunStartType(
			"in_campaign_game_over",
			LoadType.NONE,
			true,
			true
		);

		public readonly LoadType m_LoadType;
		public readonly bool m_IsGameOver;
		public readonly bool m_IsResetMap;

		private RunStartType(string name, LoadType loadType, bool isGameOver, bool isResetMap)
			: base(name)
		{
			m_LoadType = loadType;
			m_IsGameOver = isGameOver;
			m_IsResetMap = isResetMap;
		}
	}
}
