/*
 * Loads every text resource as an EffectDefinition, initializes it and registers it. PostInit is a
 * separate pass over all registered effects.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Effect
{
	//-------------------------------------------------------------------------------------------------
	public class LibraryEffect : Library<string, EffectDefinition>
	{
		/// <summary>
		/// Must be assigned before InitInternal runs, because loading reads the resource count and
		/// entries from it.
		/// </summary>
		public ResourceDatabaseText m_ResourceDatabase;

		//-------------------------------------------------------------------------------------------------
		public static LibraryEffect LibraryEffectInstance
		{
			get { return s_instance as LibraryEffect; }
		}

		//---------------------------------------------------------------------------------------------
		protected override void InitInternal()
		{
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();

			for (int resourceIndex = 0; resourceIndex < numberOfResources; resourceIndex++)
			{
				ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
				EffectDefinition effectDefinition = new EffectDefinition(resource.m_Name, resource.m_Data);
				// Each effect is initialized before it is added, and PostInit comes later as a
				// separate step.
				effectDefinition.Init();
				AddLibraryElement(effectDefinition);
			}
		}

		//---------------------------------------------------------------------------------------------
		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}

		//-------------------------------------------------------------------------------------------------
		public void PostInit()
		{
			// Runs over every registered effect, so it must be called only after InitInternal has
			// loaded them all.
			foreach (EffectDefinition effect in GetLibraryElements())
			{
				effect.PostInit();
			}
		}
	}
}
