using System;
using System.Runtime.CompilerServices;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Resource;
using Assets.Code.Utils.Attributes;
using LoadingSequencer.Src;
using UnityEngine;

namespace Game.Tests.Actors
{
    /// <summary>
    /// Starts game systems the way the installer does, through the load sequencer: libraries get their
    /// [PreLoad] step (they become the live instance and stay empty), other systems their [SystemStart];
    /// Dispose runs [SystemStop], destroys the object that holds them and tears down the self-creating
    /// singletons (localization, grouped data files) that the test brought up.
    /// </summary>
    public sealed class ActorSystems : IDisposable
    {
        private readonly GameObject m_root = new GameObject("systems");
        private readonly LoadSequencer m_libraries = new LoadSequencer();
        private readonly LoadSequencer m_systems = new LoadSequencer();
        private readonly bool m_hadLocalization = Localization.HasInstance();
        private readonly bool m_hadGroupData = ResourceGroupCsvDatabase.HasInstance();

        public ActorSystems(string[] libraries, params Type[] systems)
        {
            // What the engine's AfterAssembliesLoaded hook does: registers every custom enum value.
            RuntimeHelpers.RunClassConstructor(typeof(StaticInitializerAttribute).TypeHandle);
            foreach (string name in libraries)
            {
                m_libraries.RegisterOperations(m_root.AddComponent(typeof(ItemDefinition).Assembly.GetType(name, true)));
            }
            foreach (Type system in systems)
            {
                m_systems.RegisterOperations(m_root.AddComponent(system));
            }
            Run(m_libraries, "PreLoad");
            Run(m_systems, "SystemStart");
        }

        public T Get<T>() where T : Component => m_root.GetComponent<T>();

        public void Dispose()
        {
            Run(m_libraries, "SystemStop");
            Run(m_systems, "SystemStop");
            UnityEngine.Object.DestroyImmediate(m_root);
            if (!m_hadLocalization && Localization.HasInstance())
            {
                Localization.Instance.TeardownSingleton();
            }
            if (!m_hadGroupData)
            {
                ResourceGroupCsvDatabase.ResetForExpPlayMode();
            }
        }

        // A game library the installer would start: a concrete type deriving from Library<,>.
        internal static bool IsLibrary(Type type)
        {
            if (type.IsAbstract || type.ContainsGenericParameters) return false;
            for (Type b = type.BaseType; b != null; b = b.BaseType)
            {
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Library<,>)) return true;
            }
            return false;
        }

        internal static void Run(LoadSequencer sequencer, string group)
        {
            sequencer.RunGroups(group);
            while (sequencer.State != LoadSequencer.LoaderState.Finished)
            {
                sequencer.StartAnyUnblockedOperations();
            }
        }
    }
}
