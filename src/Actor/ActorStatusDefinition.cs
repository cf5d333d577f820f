/*
 * Holds one actor status definition: an id, the effects to run on entering and on leaving the
 * status, and a set of external buffs. The CSV constructor fills the two effect lists from rows
 * keyed enter_effects and exit_effects. Init resolves the buffs separately through the
 * DataExternalBuffs library, so ActorDataExternalBuffs stays null until Init has been called. The
 * key methods let a library store and find the definition by its id.
 */
using System.Collections.Generic;
using Assets.Code.Buff;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Actor
{
    public class ActorStatusDefinition : ILibraryElement<string>
    {
        private const string CSV_KEY_ENTER_EFFECTS = "enter_effects";
        private const string CSV_KEY_EXIT_EFFECTS = "exit_effects";

        public readonly string m_Id;

        private readonly List<EffectDefinition> m_EnterEffects;
        private readonly List<EffectDefinition> m_ExitEffects;

        private readonly string m_ExternalBuffsId;
        private DataExternalBuffs m_ActorDataExternalBuffs;

        public IReadOnlyList<EffectDefinition> EnterEffects => m_EnterEffects;
        public IReadOnlyList<EffectDefinition> ExitEffects => m_ExitEffects;
        public DataExternalBuffs ActorDataExternalBuffs => m_ActorDataExternalBuffs;

        /// <summary>
        /// The parameterless constructor leaves m_Id null but creates both effect lists. The CSV
        /// constructor chains to it so that parsing can append to those lists.
        /// </summary>
        public ActorStatusDefinition()
        {
            m_EnterEffects = new List<EffectDefinition>();
            m_ExitEffects = new List<EffectDefinition>();
        }

        public ActorStatusDefinition(
            string id,
            string csvText)
            : this()
        {
            m_Id = id;

            // The callback reports a row as valid only for the two known keys; any other key
            // returns false.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool isValid = false;

                switch (key)
                {
                    case CSV_KEY_ENTER_EFFECTS:
                        isValid = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_EnterEffects);
                        break;
                    case CSV_KEY_EXIT_EFFECTS:
                        isValid = EffectParse.ParseCellsIntoEffects(cells, GetType(), m_Id, m_ExitEffects);
                        break;
                }

                return isValid;
            });
        }

        public void Init()
        {
            // Uses m_ExternalBuffsId as the library key when it is non-null, and the status id
            // otherwise.
            m_ActorDataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_ExternalBuffsId != null ? m_ExternalBuffsId : m_Id);
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        /// <summary>
        /// Always returns true; no checks are made.
        /// </summary>
        public bool Validate()
        {
            return true;
        }
    }
}
