/*
 * Library element describing one torch trigger: its id, the tags it reacts to, the torch change it
 * applies and its trigger type, filled from CSV text by CsvUtils.ParseText. Validate rejects a
 * zero torch change.
 */
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.UI;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Torch
{
    public class TorchTriggerDefinition : ILibraryElement<string>
    {
        public readonly string                      m_Id;

        // Triggers
        public readonly IReadOnlyList<string>       m_Tags;

        // Torch
        public readonly float                       m_TorchChange = 0;

        /// <summary>
        /// Starts as COUNT, and keeps it unless the CSV parse sets a type.
        /// </summary>
        public readonly TorchTriggerType            m_Type = TorchTriggerType.COUNT;

        public TorchTriggerDefinition()
            : base()
        {
        }

        public TorchTriggerDefinition( string id, string csvText )
            : this()
        {
            m_Id = id;

            // Fields the CSV text leaves out keep their defaults: a zero change and type COUNT.
            CsvUtils.ParseText( csvText, id, this );
        }

        public bool IsKeyEqual( string key )
        {
            return m_Id == key;
        }

        public bool Validate()
        {
            bool valid = true;

            // A zero change would add nothing to the trigger total summed in TorchManager.
            if ( m_TorchChange.IsEpsilonZero() )
            {
                ValidationCheckUtils.LogValidationFail( string.Format( "TorchTriggerDefinition: [{0}] has invalid torch change[{1}], post be non zero", m_Id, m_TorchChange ) );
                valid = false;
            }

            return valid;
        }

        public string GetKey()
        {
            return m_Id;
        }
    }
}
