/*
 * A library of external-buff containers, built from CSV by the base class with a factory that
 * creates DataExternalBuffs. Once LibraryActorDataEffects has finished, it runs each container's
 * post-load validation once, unless the skip-validation debug pref is set. It uses the same
 * check-now-or-listen pattern and one-shot flag as LibraryBuff.
 */
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Buff
{
	public class LibraryDataExternalBuffs : LibraryDataContainerCsv<DataExternalBuffs>
	{
		/// <summary>
		/// The as-cast yields null if the shared singleton is not this type.
		/// </summary>
		public static LibraryDataExternalBuffs LibraryDataExternalBuffsInstance => SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.s_instance as LibraryDataExternalBuffs;

		private bool m_IsPostActorDataEffectsLibraryCalled;

		public LibraryDataExternalBuffs() : base((parseId, csvText) =>
		{
			return new DataExternalBuffs(parseId, csvText);
		})
		{
		}

		protected override void InitInternal()
		{
			base.InitInternal();

			if (LibraryActorDataEffects.Instance.IsInitializationFinished())
			{
				PostActorDataEffectsLibraryLoad();
			}

			EventManager.AddListener<EventLibraryLoaded>(OnLibraryLoad);
		}

		protected override void DestroyInternal()
		{
			base.DestroyInternal();
			m_IsPostActorDataEffectsLibraryCalled = false;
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
				// The flag is set before the pref check, so a run skipped by the pref is not
				// retried until the library is destroyed.
				if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					foreach (DataExternalBuffs externalBuffs in GetLibraryElements())
					{
						externalBuffs.PostActorDataEffectsLibraryLoadValidate();
					}
				}
			}
		}
	}
}
