using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    /// <summary>
    /// Defines what 'state' the shape is used in, which can change how they are built and the application of the shape's tags.
    /// </summary>
    public class ActiveShapeType : CustomEnum<ActiveShapeType>
    {
        /// <summary>
        /// m_IsDeactivateValid records whether shapes in this state may be deactivated. DRIVING
        /// allows it and EXECUTE_NODE does not.
        /// </summary>
        private ActiveShapeType( string name, bool isDeactivateValid ) : base( name )
        {
            m_IsDeactivateValid = isDeactivateValid;
        }
        
        [Utils.Attributes.StaticInitializer]
        public static ActiveShapeType DRIVING = new ActiveShapeType(nameof(DRIVING).ToLowerInvariant(), true);
        public static ActiveShapeType EXECUTE_NODE = new ActiveShapeType(nameof(EXECUTE_NODE).ToLowerInvariant(), false);

        public readonly bool m_IsDeactivateValid;
    }
}
