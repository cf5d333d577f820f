/*
 * One doom level loaded from CSV: an id, a doom range (m_DoomMin to m_DoomMax) and an optional
 * RunDataStats id. CsvUtils.ParseText fills the fields from the text. Init then resolves the
 * RunDataStats from its library, and Validate reports an explicit id that did not resolve.
 * DoomManager uses the range to pick active levels and adds their RunDataStats.
 */
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Utils;
using System.Linq;
using Assets.Code.UI;

namespace Assets.Code.Doom
{	
	// Do not inherit from LibraryElement as this namespace is behind an assembly definition
	public class DoomLevelDefinition : ILibraryElement<string>
	{
		#region data

		public readonly string m_Id;

        public readonly float m_DoomMin;
        public readonly float m_DoomMax;
        private readonly string m_RunDataStatsId;

        private RunDataStats m_RunDataStats;

		#endregion

		#region Constructors

		public DoomLevelDefinition()
		{
		}

		public DoomLevelDefinition(string id, string csvText)
			: this()
		{
			m_Id = id;
			// The fields are filled from the CSV text for this id.
			CsvUtils.ParseText(csvText, m_Id, this);
		}

		#endregion
		
		#region Public Methods

		public void Init()
		{
            // With no RunDataStats id in the CSV, this falls back to a RunDataStats with the same
            // id as this level.
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_RunDataStatsId ?? m_Id);
		}

		public bool IsKeyEqual(string key)
		{
			return m_Id == key;
		}

		public string GetKey()
		{
			return m_Id;
		}

		public bool Validate()
		{
			var result = true;

			// Only an explicit id is checked. A fallback to m_Id that finds nothing still passes,
			// leaving RunDataStats null.
			if (m_RunDataStatsId != null)
			{
				if (m_RunDataStats == null)
				{
					ValidationCheckUtils.LogValidationFail($"DoomLevel: {m_Id} has invalid RunDataStats {m_RunDataStatsId}]");
					result = false;
				}
			}

			return result;
		}

		#endregion
		
		#region accessors

        public RunDataStats RunDataStats
        {
            get { return m_RunDataStats; }
        }

        #endregion
	}
}
