// Stand-in for Unity.InputSystem: one binding of an action to a control path, with its override.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding : IEquatable<InputBinding>
    {
        [SerializeField] private string m_Name, m_Id, m_Path, m_Interactions, m_Processors, m_Groups, m_Action;
        [SerializeField] private bool m_IsComposite, m_IsPartOfComposite;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            m_Path = path; m_Action = action; m_Groups = groups; m_Processors = processors; m_Interactions = interactions; m_Name = name;
            m_Id = null; m_IsComposite = m_IsPartOfComposite = false;
            overridePath = overrideInteractions = overrideProcessors = null;
        }

        public string name { get => m_Name; set => m_Name = value; }
        public Guid id { get => string.IsNullOrEmpty(m_Id) ? default : Guid.Parse(m_Id); set => m_Id = value.ToString(); }
        public string path { get => m_Path; set => m_Path = value; }
        public string overridePath { get; set; }
        public string overrideInteractions { get; set; }
        public string overrideProcessors { get; set; }
        public string interactions { get => m_Interactions; set => m_Interactions = value; }
        public string processors { get => m_Processors; set => m_Processors = value; }
        public string groups { get => m_Groups; set => m_Groups = value; }
        public string action { get => m_Action; set => m_Action = value; }
        public bool isComposite { get => m_IsComposite; set => m_IsComposite = value; }
        public bool isPartOfComposite { get => m_IsPartOfComposite; set => m_IsPartOfComposite = value; }
        public bool hasOverrides => overridePath != null || overrideInteractions != null || overrideProcessors != null;
        public string effectivePath => overridePath ?? m_Path;

        internal bool InGroup(string group)
        {
            if (string.IsNullOrEmpty(m_Groups)) return false;
            foreach (string g in m_Groups.Split(';')) if (string.Equals(g.Trim(), group, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Compares every stored field exactly, case included, with id, name and the composite
        /// flags, and compares path and override path separately; the input system's binding
        /// instead compares effective path, interactions, processors, groups and action, ignoring
        /// case.
        /// </summary>
        public bool Equals(InputBinding other) =>
            m_Id == other.m_Id && m_Name == other.m_Name && m_Path == other.m_Path && overridePath == other.overridePath &&
            m_Groups == other.m_Groups && m_Action == other.m_Action && m_Interactions == other.m_Interactions &&
            m_Processors == other.m_Processors && m_IsComposite == other.m_IsComposite && m_IsPartOfComposite == other.m_IsPartOfComposite;
        public override bool Equals(object obj) => obj is InputBinding b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(m_Id, m_Path, m_Action, m_Name);
        public static bool operator ==(InputBinding a, InputBinding b) => a.Equals(b);
        public static bool operator !=(InputBinding a, InputBinding b) => !a.Equals(b);
        public override string ToString() => $"{m_Action}:{effectivePath}";
    }
}
