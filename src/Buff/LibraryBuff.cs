/*
 * A library of buff definitions built from text resources. InitInternal creates and initialises
 * each definition, registers it, and collects the distinct set of tags across all buffs. Each
 * definition's PostLibraryLoadInit has to wait for LibraryActorDataEffects. It runs at once if
 * that library has already finished, otherwise when that library's load event arrives. A flag
 * limits it to one run per lifetime, and the flag is reset on destroy.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Buff
{
	public class LibraryBuff : Library<string, BuffDefinition>
	{
		/// <summary>
		/// The as-cast yields null if the shared singleton is not a LibraryBuff.
		/// </summary>
		public static LibraryBuff LibraryBuffInstance => SingletonMonoBehaviour<Library<string, BuffDefinition>>.s_instance as LibraryBuff;
		public IReadOnlyList<string> AllTags => m_AllTags;

		[SerializeField]
		public ResourceDatabaseText m_ResourceDatabase;

		private bool m_IsPostActorDataEffectsLibraryCalled;
		private List<string> m_AllTags;
		
		protected override void InitInternal()
		{
			m_AllTags = new List<string>();
			int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
			for (int i = 0; i < numberOfResources; i++)
			{
				ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
				BuffDefinition buffDefinition = new BuffDefinition(resourceText.m_Name, resourceText.m_Data);
				buffDefinition.Init();
				AddLibraryElement(buffDefinition);
				m_AllTags.AddRange(buffDefinition.Tags);
			}
			// Collapses tags repeated across buffs, so AllTags lists each tag once.
			m_AllTags = m_AllTags.Distinct().ToList();

			// Both the direct call and the listener are needed. The load event will not come again
			// if the effects library finished first, and the flag stops a second run if both paths
			// fire.
			if (LibraryActorDataEffects.Instance.IsInitializationFinished())
			{
				PostActorDataEffectsLibraryLoad();
			}

			EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
		}

		protected override void DestroyInternal()
		{
			m_IsPostActorDataEffectsLibraryCalled = false;
			// Clearing the flag lets a later InitInternal run the post-load step again.
			EventManager.RemoveListener<EventLibraryLoaded>(OnLibraryLoad);
		}

		private void OnLibraryLoad(EventLibraryLoaded evnt)
		{
			if (evnt.m_LibraryType == typeof(LibraryActorDataEffects))
			{	
				PostActorDataEffectsLibraryLoad();
			}
		}

		private void PostActorDataEffectsLibraryLoad()
		{
			if (!m_IsPostActorDataEffectsLibraryCalled)
			{
				m_IsPostActorDataEffectsLibraryCalled = true;
				foreach (BuffDefinition buffDefinition in GetLibraryElements())
				{
					buffDefinition.PostLibraryLoadInit();
				}
			}
		}

		public override IResourceDatabase GetResourceDatabase()
		{
			return m_ResourceDatabase;
		}
	}
}
