/*
 * Builds one rules object per rules class from the text resources in a serialized database at
 * initialization, and serves them by type afterwards. Each resource's name selects a RulesType,
 * whose factory parses the resource data; GetRules then looks the object up by the requested
 * class.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Game;
using Assets.Code.Profile;
using Assets.Code.Resource;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.Tutorial;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Affinity;
using Assets.Code.AltarOfHope;
using Assets.Code.Score;

namespace Assets.Code.Rules
{
	public class RulesManager : SingletonMonoBehaviour<RulesManager>, IGameModeEnterAsyncPreStart
	{
		public RulesManager()
		{
			m_Rules = new Dictionary<Type, IRules>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			// Null resources are skipped and unknown names only log an error; if two resources map
			// to the same type, the later index overwrites the earlier.
			int numberResources = m_ResourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numberResources; ++i)
			{
				ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
				if (resourceText != null)
				{
					RulesType rulesType = CustomEnum<RulesType>.Cast(resourceText.m_Name);
					if (rulesType != null)
					{
						m_Rules[rulesType.m_RulesClassType] = rulesType.m_CreateRulesLambda.Invoke(resourceText.m_Data);
					}
					else
					{
						Debug.LogErrorFormat("RulesManager: {0} has no valid rule type", resourceText.m_Name);
					}
				}
			}
		}

		public bool GameModeEnterAsyncPreStart(GameModeType prevGameMode, GameModeType nextGameMode, bool isLoad)
		{
			return SingletonMonoBehaviour<RulesManager>.IsInitialized;
		}

		public static RulesClassType GetRules<RulesClassType>() where RulesClassType : class, IRules
		{
			// The as cast yields null when the stored object is not of the requested class.
			return SingletonMonoBehaviour<RulesManager>.Instance.m_Rules.TryGetValue(typeof(RulesClassType)) as RulesClassType;
		}

		[SerializeField]
		private ResourceDatabaseText m_ResourceDatabase;

		private Dictionary<Type, IRules> m_Rules;
	}
}
