/*
 * Keeps a DOOM-sourced DataContainer in sync with the run's DOOM value. InitPreLoad subscribes to
 * run-value changes and applies the current value. Each DOOM change clears the container, then
 * collects every doom level whose range contains the value within an epsilon and adds each level's
 * RunDataStats as a child. Destroy must be called to unsubscribe. The current level list also
 * backs the index and count queries.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Run.Events;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using Assets.Code.Doom.Events;

namespace Assets.Code.Doom
{	
	public class DoomManager
	{
		#region data

        private DataContainer m_DataContainer;
        /// <summary>
        /// Null before the first update. When several ranges contain the value, all of them are
        /// listed.
        /// </summary>
        private IReadOnlyList<DoomLevelDefinition> m_CurrentDoomLevels;
		#endregion
		
		#region constructors
		
		public DoomManager()
		{
            m_DataContainer = new DataContainer(SourceType.DOOM);
		}
		
		#endregion
		
		#region public methods
		
		public void InitPreLoad()
		{
			AddEventListeners();
            // Subscribes before reading the current value, so a change raised after this point is
            // not missed.
            UpdateDoom(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.DOOM));
		}
		
		public void InitPostLoad()
		{
		}
		
		public void Destroy()
		{
			RemoveEventListeners();
		}
		
		#endregion

		#region private methods

		private void AddEventListeners()
		{
			EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChange);
		}
		
		private void RemoveEventListeners()
		{
			EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChange);
		}

		private void HandleEventRunValueChange(EventRunValueChanged campaignValueChangeEvent)
		{
			// Other run value types are ignored.
			if(campaignValueChangeEvent.m_RunValueType == RunValueType.DOOM)
			{
                UpdateDoom(campaignValueChangeEvent.m_CurrentValue);
			}
		}

		private void UpdateDoom(float doomValue)
		{
            // Clears the container first, so stats from levels that no longer apply are removed
            // before the new ones are added.
            ClearDoom();

            m_CurrentDoomLevels = SingletonMonoBehaviour<Library<string, DoomLevelDefinition>>.Instance.GetLibraryElements(doomLevelDefinition => MathUtils.IsInEpsilonRange(doomValue, doomLevelDefinition.m_DoomMin, doomLevelDefinition.m_DoomMax));
            foreach (var doomLevelDefinition in m_CurrentDoomLevels)
            {
                m_DataContainer.AddChild(doomLevelDefinition.RunDataStats);
            }
        }

        private void ClearDoom()
        {
            m_DataContainer.Clear();
            m_CurrentDoomLevels = null;
        }

        public DoomLevelDefinition GetDoomLevelDefinition(int index)
        {
            DoomLevelDefinition result = null;
            // Gives null when no list exists or the index is past its end.
            if (null != m_CurrentDoomLevels && index < m_CurrentDoomLevels.Count)
			{
                result = m_CurrentDoomLevels[index];
			}
            return result;
        }

        public int GetTorchLevelCount()
        {
            // 0 when no update has run yet.
            return m_CurrentDoomLevels?.Count ?? 0;
        }

        #endregion
        #region accessors
		
        public DataContainer DataContainer
		{
            get { return m_DataContainer; }
		}
		
		#endregion
	}
}
