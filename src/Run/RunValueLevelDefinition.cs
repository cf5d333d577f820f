/*
 * Describes one level of a run value, parsed from the CSV block keyed by its id. Init then finds
 * its actor skill effects, external buffs and run stats in their singleton libraries and puts the
 * first two into a fresh DataContainer tagged with the run value's source. Call Init after those
 * libraries are filled and before Validate or the getters, because lookups happen only there.
 */
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
	public class RunValueLevelDefinition : ILibraryElement<string>
	{
		public readonly string m_Id;

		public readonly RunValueType m_RunValueType;

		public readonly IReadOnlyList<string> m_Tags;

		public readonly bool m_IsPercent;

		public readonly float m_Min;

		public readonly float m_Max;

		// CSV Backed fields //

		private DataContainer m_ActorDataContainer;

		/// <summary>
		/// Optional CSV ids; when one is left null, Init looks that element up by m_Id instead.
		/// </summary>
		private readonly string m_ActorDataEffectsId;
		private ActorDataEffects m_ActorDataSkillEffects;

		private readonly string m_DataExternalBuffsId;
		private DataExternalBuffs m_DataExternalBuffs;

		private DataContainer m_RunDataContainer;

		private readonly string m_RunDataStatsId;
		private RunDataStats m_RunDataStats;

		public RunValueLevelDefinition()
		{
			m_Tags = new List<string>();
		}

		public RunValueLevelDefinition(string id, string csvText) : this()
		{
			m_Id = id;

			CsvUtils.ParseText(csvText, m_Id, this);
		}
		
		/// <summary>
		/// Each lookup tries the explicit id first, else m_Id: a level "lvl_a" with no ids set
		/// finds effects, buffs and stats all under "lvl_a". Only elements that are found join the
		/// container.
		/// </summary>
		public void Init()
		{
			m_ActorDataContainer = new DataContainer();
			m_ActorDataSkillEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
			
			if (m_ActorDataSkillEffects != null)
			{
				m_ActorDataContainer.AddChild(m_ActorDataSkillEffects);
			}	
			
			m_DataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_DataExternalBuffsId ?? m_Id);
			if (m_DataExternalBuffs != null)
			{
				m_ActorDataContainer.AddChild(m_DataExternalBuffs);
			}

			// Runs after both children are added, so each one gets the source type of
			// m_RunValueType and this id. It reads m_RunValueType.m_SourceType, so a null run
			// value type throws here.
			m_ActorDataContainer.SetSourceOfChildren(m_RunValueType.m_SourceType, m_Id);

			m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_RunDataStatsId ?? m_Id);
		}

		#region ILibraryElement implementation

		public bool IsKeyEqual(string key)
		{
			return m_Id == key;
		}

		public string GetKey()
		{
			return m_Id;
		}
		
		#endregion //ILibraryElement implementation
		#region Validate

		/// <summary>
		/// Flags an id given in CSV whose element Init did not find; an id left null passes even if
		/// the fallback lookup by m_Id found nothing.
		/// </summary>
		public bool Validate()
		{
			bool valid = true;

			if (m_RunValueType == null)
			{
				ValidationCheckUtils.LogValidationFail($"RunValueLevelDefinition: {m_Id} has no m_RunValueType");
			}
			
			if (m_DataExternalBuffsId != null && m_DataExternalBuffs == null)
			{
				ValidationCheckUtils.LogValidationFail($"RunValueLevelDefinition: {m_Id} has invalid External Buffs [{m_DataExternalBuffsId}]");
				valid = false;
			}

			if (m_RunDataStatsId != null && m_RunDataStats == null)
			{
				ValidationCheckUtils.LogValidationFail($"RunValueLevelDefinition: {m_Id} has invalid RunDataStats [{m_RunDataStatsId}]");
				valid = false;
			}
			
			if (m_RunDataStatsId != null && m_RunDataStats == null)
			{
				ValidationCheckUtils.LogValidationFail($"RunValueLevelDefinition: {m_Id} has invalid RunDataStats [{m_RunDataStatsId}]");
				valid = false;
			}
			
			return valid;
		}

		#endregion //Validate

		public DataContainer ActorDataContainer => m_ActorDataContainer;

		public ActorDataEffects ActorDataSkillEffects => m_ActorDataSkillEffects;

		public DataExternalBuffs DataExternalBuffs => m_DataExternalBuffs;

		public DataContainer RunDataContainer => m_RunDataContainer;

		public RunDataStats RunDataStats => m_RunDataStats;
	}
}
